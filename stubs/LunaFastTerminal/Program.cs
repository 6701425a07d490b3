// Stand-in for the door face terminal (a device) that 016 LunaFastTerminal commands: start it with the
// port and the account: LunaFastTerminal 8092 admin secret. Each command is printed.
namespace LunaFastTerminalStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8092;
            var terminal = new Terminal(port, args.Length > 1 ? args[1] : "admin", args.Length > 2 ? args[2] : "admin");
            terminal.Log += Console.WriteLine;
            terminal.Start();
            Console.WriteLine($"LunaFastTerminal listening on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
