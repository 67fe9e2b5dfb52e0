using System;
using Beldevo.Year_2021_Rep.DataAccess.JTable;

namespace Beldevo.Year_2021_Rep.DataAccess.Data
{
    // PLACEHOLDER: to be written (issue 5)
    public class DALJTable : IDALJTable
    {
        public void SyncData()
        {
            throw new NotImplementedException();
        }
    }
}
