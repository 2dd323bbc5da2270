namespace DRADANIX.Common.Services
{
    /// <summary>
    /// Asks the user to log in and tells whether someone is logged in.
    /// </summary>
    public interface ILogInService
    {
        void ShowDialog();

        bool LoggedIn { get; }
    }
}
