// Stand-in for the transfer company's booking web service, which can't be had here.
// Runs it by itself: dotnet run --project stubs/BookingServer -- --urls http://127.0.0.1:5080
namespace BookingServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            BookingService.Build(args).Run();
        }
    }
}
