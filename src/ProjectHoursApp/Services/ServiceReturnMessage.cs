/*
 * A success flag paired with a message text.
 */
namespace ProjectHoursApp.Services
{
    public class ServiceReturnMessage
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
