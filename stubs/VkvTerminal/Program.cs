// Stand-in for the Vkv display terminal (a device): start it with the port and the folder for its
// screen picture: VkvTerminal 8090 /tmp/vkv. Each picture taken is printed and saved as screen.png.
namespace VkvTerminalStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            var folder = args.Length > 1 ? args[1] : Directory.GetCurrentDirectory();
            var terminal = new Terminal(port, folder);
            terminal.Log += Console.WriteLine;
            terminal.Start();
            Console.WriteLine($"VkvTerminal listening on http://127.0.0.1:{port}/, screen: {terminal.ScreenPath}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
