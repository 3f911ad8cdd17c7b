namespace AppTests
{
    internal static class HostPhoneScreens
    {
        /// <summary>Does the action; returns only the screen printed after it (HostPhone.Do also returns the screen before).</summary>
        public static string Act(this HostPhone phone, string action)
        {
            string printed = phone.Do(action);
            return printed.Substring(printed.IndexOf("> " + action, System.StringComparison.Ordinal));
        }
    }
}
