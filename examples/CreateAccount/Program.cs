using System;
using System.ComponentModel;
using System.Threading;
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.DataAccess;
using Beldevo.Year_2021_Rep.DataAccess.Code;
using Beldevo.Year_2021_Rep.DataAccess.Controller;
using Beldevo.Year_2021_Rep.Model.Enums;
using Beldevo.Year_2021_Rep.Module;

/// <summary>
/// Creates the main and code databases from their templates, then the account database of a
/// region code, a unit code and a year: CreateAccount.exe 11 11 2021 (a unit code equal to the
/// region code makes a region account, any other a school account). The connection string is
/// the environment variable BELDEVO_CONNECTION.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.WriteLine("usage: CreateAccount <region code> <unit code> <year>");
            return 2;
        }
        string dqdm = args[0], dwdm = args[1];
        int year = int.Parse(args[2]);

        foreach (var template in new[] { new[] { SqlHelper.DBMainName, "main.zip" }, new[] { SqlHelper.DBCodeName, "code.zip" } })
        {
            var creator = new CreateDatabase();
            creator.Init(year, template[0], template[1], DataBaseOptions.MySql);
            if (creator.Exist())
            {
                Console.WriteLine("{0} exists", template[0]);
                continue;
            }
            Run(creator, creator.Execute);
        }

        int accountType = dqdm == dwdm ? 1 : 0;
        string database = string.Format("example_{0}_{1}", dwdm, year);
        if (DALResolver.Instance.Resolve<IDALController>().DatabaseExists(database))
        {
            Console.WriteLine("{0} exists", database);
        }
        else
        {
            var accountCreator = new CreateAccountDatabase();
            try
            {
                Run(accountCreator, () => accountCreator.Begin(accountType, database, dqdm, dwdm, year, DataBaseOptions.MySql));
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }

        var codeDAL = DALResolver.Instance.Resolve<IDALCode>();
        Console.WriteLine("rootdwdm = {0}", codeDAL.GetAppVar("rootdwdm", database).Value);
        Console.WriteLine("accounttype = {0}", codeDAL.GetAppVar("accounttype", database).Value);
        return 0;
    }

    /// <summary>
    /// Starts the worker, prints each progress message as it comes and waits for the end.
    /// </summary>
    private static void Run(BackgroundWorker worker, Action start)
    {
        var done = new ManualResetEvent(false);
        worker.ProgressChanged += (s, e) => Console.WriteLine(e.UserState);
        worker.RunWorkerCompleted += (s, e) =>
        {
            if (e.Error != null)
            {
                Console.WriteLine("error: {0}", e.Error.Message);
            }
            done.Set();
        };
        start();
        done.WaitOne();
    }
}
