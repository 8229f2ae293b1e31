namespace TicketPrinter
{
    /// <summary>
    /// The theater's details that tickets show: {theater} and the {showtime} format.
    /// </summary>
    public class Settings
    {
        public string theaterName = "";
        public string showtimeFormat = "ddd d MMM h:mm tt";
    }
}
