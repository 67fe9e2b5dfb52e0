/*
 * Maps each data-access interface to a factory for its MySQL class and hands out a new instance on
 * every Resolve call. The engine is read from ConnectionManager at each call, so a change of
 * engine there applies to the next call. Any engine but MySQL throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Beldevo.Year_2021_Rep.DataAccess.Account;
using Beldevo.Year_2021_Rep.DataAccess.Code;
using Beldevo.Year_2021_Rep.DataAccess.Controller;
using Beldevo.Year_2021_Rep.DataAccess.Data;
using Beldevo.Year_2021_Rep.DataAccess.JTable;
using Beldevo.Year_2021_Rep.DataAccess.Region;
using Beldevo.Year_2021_Rep.DataAccess.School;
using Beldevo.Year_2021_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2021_Rep.Model.Enums;

namespace Beldevo.Year_2021_Rep.DataAccess
{
    /// <summary>
    /// Hands out the data-access classes of the engine in use.
    /// </summary>
    public class DALResolver
    {
        private static readonly DALResolver instance = new DALResolver();

        public static DALResolver Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// These are factories, not instances, so each Resolve builds a fresh object. An interface
        /// missing from this table makes Resolve throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<Type, Func<object>> mySql = new Dictionary<Type, Func<object>>()
        {
            { typeof(IDALController), () => new DALController() },
            { typeof(IAccountDAL), () => new AccountDAL() },
            { typeof(IAccountdbsDAL), () => new AccountdbsDAL() },
            { typeof(IDALRegion), () => new DALRegion() },
            { typeof(IDALSchool), () => new DALSchool() },
            { typeof(IDALCode), () => new DALCode() },
            { typeof(IDALJTable), () => new DALJTable() },
        };

        public DataBaseOptions DataBaseOption
        {
            get { return ConnectionManager.Instance.DataBaseOption; }
        }

        public T Resolve<T>()
        {
            // Checked before the lookup, so a non-MySQL engine fails with the engine's name in the
            // message.
            if (DataBaseOption != DataBaseOptions.MySql)
            {
                throw new NotSupportedException(string.Format("没有{0}的数据访问", DataBaseOption));
            }
            return (T)mySql[typeof(T)]();
        }
    }
}
