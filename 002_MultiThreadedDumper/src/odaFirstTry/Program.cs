/*
 * Activates and initializes the drawing SDK, then scans every top-level .dwg file in a "Drawings"
 * folder under the current directory in parallel, one task per file. Main owns a memory
 * transaction and the shared host services, which each task uses to read its file. Reads are
 * serialized by a shared lock, while the sysname scans run concurrently. Main waits for every task
 * before it stops transactions, uninitializes the SDK and prints the file count, elapsed time and
 * open-error count.
 */
using System;
using System.Threading.Tasks;
using Teigha.TD;
using Teigha.Core;
using System.Threading;
using System.Diagnostics;
using System.IO;

namespace odaFirstTry
{
    class Program
    {
        private static object sync = new object(); // sync has to be defined outside the lambda expression 
        private static int openErrorCount = 0; // number of errors of corupt drawings counted here so the log messages remain clean. 

        /// <summary>
        /// The constructor activates the SDK, so constructing this object must come before
        /// TD_Db.odInitialize.
        /// </summary>
        class SystemServices : RxSystemServicesImpl 
        { 
            public SystemServices() 
            {  
                Teigha.Core.Globals.odActivate(ActivationData.userInfo, ActivationData.userSignature); 
            } 
        }

        static void Main(string[] args)
        {
            SystemServices systemServices = new SystemServices();
            //TIMING
            Stopwatch timer = new Stopwatch();
            timer.Start();
            openErrorCount = 0;
            MemoryManager mm = MemoryManager.GetMemoryManager();
            MemoryTransaction mtr = mm.StartTransaction(Thread.CurrentThread.ManagedThreadId);
            ExHostAppServices hostApp = new ExHostAppServices();
            hostApp.disableOutput(true);
            // This is set on the shared host object before any worker task starts reading through
            // it.
            hostApp.setMtMode(1);
            TD_Db.odInitialize(systemServices);
            
            // Subfolders are not searched. Directory.GetFiles throws if the Drawings folder does
            // not exist.
            string[] files = Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(), "Drawings"), "*.dwg", SearchOption.TopDirectoryOnly);

            // An empty folder gives an empty array, so WaitAll returns at once.
            Task<int>[] taskArray = new Task<int>[files.Length];

            for (int j = 0; j < files.Length; j++)
            {
                taskArray[j] = DumpFile(files[j], hostApp);
            }

            // If any task faulted, for example through the exception rethrown in ContainsSysName,
            // WaitAll throws an AggregateException and the cleanup below is skipped.
            Task.WaitAll(taskArray);
            
            // Shutdown runs only after all tasks have finished, in this order: the main
            // transaction, then all remaining transactions, then the SDK.
            mm.StopTransaction(mtr);
            mm.StopAll();
            TD_Db.odUninitialize();
            
            //TIMING 
            timer.Stop();

            Console.WriteLine("Searched {0} drawings", files.Length);
            Console.WriteLine("Elapsed Time: {0} ", timer.Elapsed.ToString());
            Console.WriteLine("Error Count: {0}", openErrorCount.ToString());
            Console.ReadKey();
        }
        /// <summary>
        /// Opens a file and scans it for the sysname
        /// </summary>
        /// <param name="fileName">the drawing name</param>
        /// <param name="hostApp">the hostapplication which contains the settings</param>
        /// <returns></returns>
        private static Task<int> DumpFile(string fileName, ExHostAppServices hostApp) {
            // The task runs on a pool thread, so its memory transaction is keyed by that thread's
            // id, not by Main's.
            return Task.Factory.StartNew(() =>
            {
                MemoryTransaction mtr = MemoryManager.GetMemoryManager().StartTransaction(Thread.CurrentThread.ManagedThreadId);
                OdDbDatabase pDb = null;
                FileInfo finfo = new FileInfo(fileName);
                // The size is captured here, before the scan, and FileInfo keeps that value. The
                // printed size therefore does not reflect a rewrite done by ContainsSysName.
                finfo.Refresh();
                lock (sync) // We have to lock readFile because it is not thread safe
                {
                    try
                    {
                        pDb = hostApp.readFile(fileName);
                    }
                    catch (OdError ex)
                    {
                        Console.WriteLine("Error Opening Drawing:  {0}", ex.Message);
                        // The counter is only changed inside the lock, so concurrent tasks do not
                        // lose increments.
                        openErrorCount++;
                    }

                }

                // pDb stays null when readFile threw an OdError. Such a failure prints both this
                // message and the one above. Other exception types are not caught and fault the
                // task.
                if (pDb == null)
                {
                    Console.WriteLine("Error Opening DWG file {0} does not exist or is incorrect", fileName);
                }
                else
                {

                    MultiThreadedDumper.AldaVioUpdater updater = new MultiThreadedDumper.AldaVioUpdater();

                    // The scan runs outside the lock, so several drawings are processed at the
                    // same time. The name searched for is always "fred".
                    Console.WriteLine(string.Format("Drawing: {0} contains the SysName {1} = {2}. File size = {3}", Path.GetFileName(fileName), "fred",  updater.ContainsSysName(pDb, "fred"), finfo.Length));
                
                }

                MemoryManager.GetMemoryManager().StopTransaction(mtr, Thread.CurrentThread.ManagedThreadId);
                // The result is always 0. Outcomes are reported only through console output and
                // openErrorCount.
                return 0;
            });
        }
    }
}
