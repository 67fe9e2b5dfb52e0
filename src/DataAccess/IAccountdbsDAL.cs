using System.Collections.ObjectModel;
using Beldevo.Year_2021_Rep.Model.Account;

namespace Beldevo.Year_2021_Rep.DataAccess
{
    public interface IAccountdbsDAL
    {
        /// <summary>
        /// The year databases of that year in that Selected state.
        /// </summary>
        ObservableCollection<ModelAccountInfodbs> Select(int year, int selected);

        void InsertOrUpdate(ModelAccountInfodbs accountdbs);
    }
}
