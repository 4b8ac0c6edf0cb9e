namespace ProjectHoursApp.Model
{
    /// <summary>
    /// What the trial sign-up pages collect, sent to the back end in one request.
    /// </summary>
    public class TryOutInfo
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string Password { get; set; }
        public string Project { get; set; }
        public string Activity1 { get; set; }
        public string Activity2 { get; set; }
        public string Source { get; set; }
        public string Language { get; set; }
    }
}
