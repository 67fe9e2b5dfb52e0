using Beldevo.Year_2021_Rep.Model.Account;

namespace Beldevo.Year_2021_Rep.DataAccess.Account
{
    public interface IAccountDAL
    {
        /// <summary>
        /// Returns the new AccountID.
        /// </summary>
        int Insert(ModelAccountInfo account);

        /// <summary>
        /// The account of that AccountID, or null when there is none.
        /// </summary>
        ModelAccountInfo Select(int accountID);
    }
}
