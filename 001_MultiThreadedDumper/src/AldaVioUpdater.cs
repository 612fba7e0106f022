/*
 * Rewrites the "sysname" attributes of block references in a drawing's model-space layout and
 * saves the drawing over its own file if anything changed. The attribute scan runs inside a memory
 * transaction keyed by the current thread id, which is stopped before saving. The method returns
 * true when at least one attribute's text matched the requested name, ignoring case.
 */
using System;
using System.Linq;
using Teigha.TD;
using Teigha.Core;

namespace MultiThreadedDumper
{
    class AldaVioUpdater
    {
      public bool ContainsSysName(OdDbDatabase pDb, string sysname)
		  {
			  bool result = false;
        MemoryTransaction mTransaction = Teigha.Core.MemoryManager.GetMemoryManager().StartTransaction(System.Threading.Thread.CurrentThread.ManagedThreadId);
        OdDbBlockTable blkTbl                 = (OdDbBlockTable)(pDb.getBlockTableId().safeOpenObject());
        OdDbSymbolTableIterator blkTblIter    = blkTbl.newIterator();

        blkTblIter.start();
        while (!blkTblIter.done())
        {
            OdDbBlockTableRecord blkTblRec = (OdDbBlockTableRecord) (blkTblIter.getRecordId().safeOpenObject());
            if (blkTblRec == null) {
              blkTblIter.step();
              continue;
            }

            // Skips records that are not layouts or whose lowercased name lacks "model", so
            // "*Model_Space" is scanned and "*Paper_Space" is not.
            if (!blkTblRec.isLayout() || !blkTblRec.getName().ToLower().Contains("model")) {
              blkTblIter.step();
              continue;
          }

          OdDbObjectIterator blkTblRecIter = blkTblRec.newIterator();
          while (!blkTblRecIter.done())
          {
              // The cast yields null for entities that are not block references, and those are
              // stepped past.
              OdDbBlockReference pBlkRef = OdDbBlockReference.cast(blkTblRecIter.objectId().safeOpenObject());
              if (pBlkRef == null)
              {
                blkTblRecIter.step();
                continue;
              }

              OdDbObjectIterator attrIter = pBlkRef.attributeIterator();
              while (!attrIter.done())
              {
                  // Opened for write because both branches below overwrite the text.
                  OdDbAttribute pAttr = (OdDbAttribute) (attrIter.objectId().safeOpenObject(OpenMode.kForWrite));
                  if (pAttr.tag().Equals("sysname", StringComparison.InvariantCultureIgnoreCase))
                  {
										// Non-matching "sysname" attributes are overwritten too,
										// so every one of them changes on each run.
										if (pAttr.textString().Equals(sysname, StringComparison.InvariantCultureIgnoreCase))
										{
                      pAttr.setTextString("not Fred");
                      result = true;
                  } else
                  {
				            pAttr.setTextString("Fred");
                  }

                  }
                  attrIter.step();
              }
              blkTblRecIter.step();
          }
          blkTblIter.step();
      }
      Teigha.Core.MemoryManager.GetMemoryManager().StopTransaction(mTransaction);

        // The database only counts as modified if some attribute was set.
        if (pDb.isModified())
        {             
            try
            {
                pDb.writeFile(pDb.getFilename(), SaveType.kDwg, pDb.originalFileVersion(), true);
            }
            catch (OdError e)
            {
                // An OdError is printed and swallowed, so the match result is still returned; any
                // other exception is rethrown.
                Console.WriteLine(String.Format("Error: {0}", e.description()));
            }
            catch (System.Exception)
            {
                Console.WriteLine("\nUnexpected error.");
                throw;
            }
        }

			  return result;

    }

}
}
