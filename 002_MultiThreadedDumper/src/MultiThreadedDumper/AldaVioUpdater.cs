/*
 * Scans a drawing's model-space block references for attributes tagged sysname and reports whether
 * any value matches a given name. The scan also writes to the drawing: a matching value becomes
 * "not Fred" and any other sysname value becomes "Fred". All objects are opened inside a memory
 * transaction keyed by the calling thread. That transaction ends before the database is saved back
 * over its own file, and only if the database reports being modified.
 */
using System;
using System.Linq;
using Teigha.Core;
using Teigha.TD;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace MultiThreadedDumper
{
    class AldaVioUpdater
    {
        /// <summary>
        /// Looks through all the model space blocks in a drawing and checks for the presence of a sysname attribute
        /// </summary>
        /// <param name="pDb">The database to search</param>
        /// <param name="sysname">the sysname to search for</param>
        /// <returns></returns>
        public Boolean ContainsSysName(OdDbDatabase pDb, string sysname)
        {
            Boolean foundSysName = false;

            // The same thread id must be passed to StopTransaction below, so this method has to
            // start and finish on one thread.
            MemoryTransaction mtr = MemoryManager.GetMemoryManager().StartTransaction(Thread.CurrentThread.ManagedThreadId);
            OdDbBlockTable pBlockTable = (OdDbBlockTable)pDb.getBlockTableId().safeOpenObject();
            OdDbSymbolTableIterator pBlockTableIter = pBlockTable.newIterator();

            for (pBlockTableIter.start(); !pBlockTableIter.done(); pBlockTableIter.step())
            {     
                OdDbBlockTableRecord pBlockTableRec = (OdDbBlockTableRecord)pBlockTableIter.getRecordId().safeOpenObject();
                if (pBlockTableRec == null) continue;
                // Only layout blocks pass this check, which leaves model space and paper space.
                if (pBlockTableRec.isLayout() == false) continue;

                // The name is lowercased before the test, so for example "*Model_Space" passes and
                // "*Paper_Space" is skipped.
                if (!pBlockTableRec.getName().ToLower().Contains("model")) continue;

                OdDbObjectIterator it = pBlockTableRec.newIterator();
                while (!it.done())
                {
                    OdDbBlockReference br = OdDbBlockReference.cast(it.objectId().safeOpenObject());

                    // cast gives null for entities that are not block references. The iterator is
                    // stepped before continuing because otherwise the while loop would never
                    // advance.
                    if (br == null) { it.step(); continue; }

                    OdDbObjectIterator aIt = br.attributeIterator();
                    while (!aIt.done())
                    {
                        // The attribute is opened for write because its text may be replaced
                        // below.
                        OdDbAttribute att_obj = (OdDbAttribute)aIt.objectId().safeOpenObject(OpenMode.kForWrite);

                        if (att_obj.tag().Equals("sysname", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Both comparisons ignore case, so with sysname "fred" an attribute
                            // tagged "SYSNAME" holding "FRED" counts as a match.
                            if (att_obj.textString().Equals(sysname, StringComparison.InvariantCultureIgnoreCase))
                            {
                                att_obj.setTextString("not Fred");
                                foundSysName = true;
                            }
                            else
                            {
                                att_obj.setTextString("Fred");
                            }
                            
                        }
                        aIt.step();
                    }

                    it.step();

                }
            }

            // The transaction is closed before saving, so the write below runs outside it.
            MemoryManager.GetMemoryManager().StopTransaction(mtr, Thread.CurrentThread.ManagedThreadId);

            // Example of updating a drawing (this was not part of the test but shows it can be done)
            if (pDb.isModified())
            {
                try
                {
                    // The file is written to the path it was read from, in its original version,
                    // replacing the file on disk.
                    pDb.writeFile(pDb.getFilename(), SaveType.kDwg, pDb.originalFileVersion(), true);
                    FileInfo fInfo = new FileInfo(pDb.getFilename());
                    // This check runs only in debug builds and confirms the rewritten file is not
                    // empty.
                    Debug.Assert(fInfo.Length != 0, "Something bad has happened");
                
                }
                catch (OdError ex)
                {
                    // A save error is only logged, and the match flag is still returned.
                    Console.WriteLine(string.Format("Error Saving: {0}", ex.description()));
                }
                catch (Exception)
                {
                    Console.WriteLine("\nUnexpected error.");
                    throw;
                }
            }

            return foundSysName;
        }
    
    }

}
