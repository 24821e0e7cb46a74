/*
 * Carries one public LoginDate string, null until assigned.
 */
namespace baseclass
{
    public class ServerReturnInfo
    {
        public string LoginDate;
    }
}
