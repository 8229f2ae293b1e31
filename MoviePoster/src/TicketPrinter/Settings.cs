namespace TicketPrinter
{
    /// <summary>
    /// Passed to bindFields by the program; an info card needs no theater details.
    /// </summary>
    public class Settings
    {
    }
}
