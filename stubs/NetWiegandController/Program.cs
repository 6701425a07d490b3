// Stand-in for the Net Wiegand controller (a device): console front of Controller. Each stdin line
// "<input> <value>" is sent to that input (e.g. "wiegand0 10000000100110000001110010" a card code,
// "in0B 1" / "in0B 0" the door contact, "in0A 1" the access-granted signal); "drop" ends the open
// inputs. Outputs and input openings are printed.
namespace NetWiegandController
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8091;
            var controller = new Controller(port);
            controller.Log += Console.WriteLine;
            controller.Start();
            Console.WriteLine($"NetWiegandController listening on http://127.0.0.1:{port}/");

            string? line;
            while ((line = Console.ReadLine()) != null)
            {
                var items = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (items.Length == 1 && items[0] == "drop")
                {
                    controller.Drop();
                }
                else if (items.Length == 2)
                {
                    Console.WriteLine($"[input] {items[0]} {items[1]}: sent to {controller.Feed(items[0], items[1])} open request(s)");
                }
                else if (items.Length > 0)
                {
                    Console.WriteLine("Usage: <input> <value> (wiegand0 1010..., in0B 1, in0A 1) or drop");
                }
            }
            // Without a console (stdin closed) it keeps serving until stopped.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
