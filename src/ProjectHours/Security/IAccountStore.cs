/*
 * Declares account storage: a login check and save, read and delete of account info.
 */
namespace ProjectHours.Security
{
    public interface IAccountStore
    {
        bool IsLoggedIn();
        void SetAccountInfo(AccountInfo accountInfo);
        AccountInfo GetAccountInfo();
        void DeleteAccount();
    }

}
