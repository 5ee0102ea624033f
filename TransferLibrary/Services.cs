/*
 * Hands out a new Manager instance as IManager on every call.
 */
namespace TransferLibrary
{
    public class Services
    {
        public static TransferLibrary.Interfaces.IManager GetManager()
        {
            return new Managers.Manager();
        }
    }
}
