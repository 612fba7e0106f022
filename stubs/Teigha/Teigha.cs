// A plain stand-in for the Teigha drawings SDK, which no registry serves: only the members that this
// project calls. It can verify no activation, so odInitialize refuses every one. It reads and writes
// drawings in a plain text form, one item a line (README.md), not in the DWG format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Teigha.Core;

namespace Teigha.Core
{
    public class OdError : Exception
    {
        public OdError(string description) : base(description)
        {
        }

        public string description() => Message;
    }

    public static class Globals
    {
        /// <summary>
        /// Empty body, so both arguments are ignored; the real SDK takes them as its activation
        /// data.
        /// </summary>
        public static void odActivate(string userInfo, string userSignature)
        {
        }
    }

    public class RxSystemServicesImpl
    {
    }

    public enum OpenMode
    {
        kForRead,
        kForWrite
    }

    // Managed code has nothing to free, so a transaction is a plain object.
    public class MemoryTransaction
    {
    }

    public class MemoryManager
    {
        private static readonly MemoryManager manager = new MemoryManager();

        public static MemoryManager GetMemoryManager() => manager;

        public MemoryTransaction StartTransaction(int threadId) => new MemoryTransaction();

        public void StopTransaction(MemoryTransaction transaction)
        {
        }

        public void StopTransaction(MemoryTransaction transaction, int threadId)
        {
        }

        public void StopAll()
        {
        }
    }
}

namespace Teigha.TD
{
    public enum SaveType
    {
        kDwg
    }

    public static class TD_Db
    {
        public static void odInitialize(RxSystemServicesImpl systemServices)
        {
            throw new OdError("The SDK is not activated: the activation data can't be verified.");
        }

        public static void odUninitialize()
        {
        }
    }

    public class ExHostAppServices
    {
        public void disableOutput(bool disable)
        {
        }

        /// <summary>
        /// Ignores mode, where the real SDK switches its multithreading mode with it.
        /// </summary>
        public void setMtMode(int mode)
        {
        }

        public OdDbDatabase readFile(string fileName)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(fileName);
            }
            catch (Exception e)
            {
                throw new OdError(string.Format("Can't read {0}: {1}", fileName, e.Message));
            }
            if (lines.Length == 0 || !lines[0].StartsWith("AC") || lines[0].Contains(' '))
            {
                throw new OdError(string.Format("{0} is not a drawing: line 1 holds no version.", fileName));
            }

            OdDbDatabase db = new OdDbDatabase(fileName, lines[0]);
            OdDbObject record = null;
            OdDbObject insert = null;
            for (int i = 1; i < lines.Length; i++)
            {
                string[] words = lines[i].Split(' ', 3);
                bool header = words[0] == "LAYOUT" || words[0] == "BLOCK";
                if (header && words.Length > 1)
                {
                    record = new OdDbBlockTableRecord(lines[i]);
                    db.blockTable.children.Add(record);
                    insert = null;
                }
                else if (words[0] == "ATTRIB" && words.Length == 3 && insert != null)
                {
                    insert.children.Add(new OdDbAttribute(db, words[1], words[2]));
                }
                else if (words.Length == 1 && words[0] != "" && !header && words[0] != "ATTRIB" && record != null)
                {
                    OdDbObject entity = words[0] == "INSERT" ? new OdDbBlockReference() : new OdDbObject(words[0]);
                    record.children.Add(entity);
                    insert = entity as OdDbBlockReference;
                }
                else
                {
                    throw new OdError(string.Format("{0} is not a drawing: line {1} has nowhere to belong.", fileName, i + 1));
                }
            }
            return db;
        }
    }

    public class OdDbDatabase
    {
        private readonly string fileName;
        private readonly string version;
        internal readonly OdDbBlockTable blockTable = new OdDbBlockTable();
        internal bool modified;

        internal OdDbDatabase(string fileName, string version)
        {
            this.fileName = fileName;
            this.version = version;
        }

        public OdDbObjectId getBlockTableId() => new OdDbObjectId(blockTable);

        /// <summary>
        /// In this stub only OdDbAttribute.setTextString sets modified, while the real SDK reports
        /// a change made by any means.
        /// </summary>
        public bool isModified() => modified;

        public string getFilename() => fileName;

        public string originalFileVersion() => version;

        public void writeFile(string fileName, SaveType type, string version, bool saveThumbnail)
        {
            StringBuilder text = new StringBuilder(version).Append('\n');
            foreach (OdDbObject record in blockTable.children)
            {
                record.write(text);
            }
            try
            {
                File.WriteAllText(fileName, text.ToString());
            }
            catch (Exception e)
            {
                throw new OdError(string.Format("Can't write {0}: {1}", fileName, e.Message));
            }
        }
    }

    // An object is one line of the drawing file; its children's lines follow it.
    public class OdDbObject
    {
        private readonly string word;
        internal readonly List<OdDbObject> children = new List<OdDbObject>();

        internal OdDbObject(string word)
        {
            this.word = word;
        }

        internal virtual string line() => word;

        internal void write(StringBuilder text)
        {
            text.Append(line()).Append('\n');
            foreach (OdDbObject child in children)
            {
                child.write(text);
            }
        }
    }

    public class OdDbObjectId
    {
        private readonly OdDbObject target;

        internal OdDbObjectId(OdDbObject target)
        {
            this.target = target;
        }

        public OdDbObject safeOpenObject() => target;

        /// <summary>
        /// Ignores mode and returns the same object for read and write.
        /// </summary>
        public OdDbObject safeOpenObject(OpenMode mode) => target;
    }

    public class OdDbObjectIterator
    {
        private readonly List<OdDbObject> objects;
        protected int index;

        internal OdDbObjectIterator(List<OdDbObject> objects)
        {
            this.objects = objects;
        }

        public bool done() => index >= objects.Count;

        public void step() => index++;

        public OdDbObjectId objectId() => new OdDbObjectId(objects[index]);
    }

    public class OdDbSymbolTableIterator : OdDbObjectIterator
    {
        internal OdDbSymbolTableIterator(List<OdDbObject> records) : base(records)
        {
        }

        public void start() => index = 0;

        public OdDbObjectId getRecordId() => objectId();
    }

    public class OdDbBlockTable : OdDbObject
    {
        internal OdDbBlockTable() : base(null)
        {
        }

        public OdDbSymbolTableIterator newIterator() => new OdDbSymbolTableIterator(children);
    }

    public class OdDbBlockTableRecord : OdDbObject
    {
        internal OdDbBlockTableRecord(string line) : base(line)
        {
        }

        public bool isLayout() => line().StartsWith("LAYOUT ");

        public string getName() => line().Substring(line().IndexOf(' ') + 1);

        public OdDbObjectIterator newIterator() => new OdDbObjectIterator(children);
    }

    public class OdDbBlockReference : OdDbObject
    {
        internal OdDbBlockReference() : base("INSERT")
        {
        }

        public static OdDbBlockReference cast(OdDbObject obj) => obj as OdDbBlockReference;

        public OdDbObjectIterator attributeIterator() => new OdDbObjectIterator(children);
    }

    public class OdDbAttribute : OdDbObject
    {
        private readonly OdDbDatabase database;
        private readonly string tagName;
        private string text;

        internal OdDbAttribute(OdDbDatabase database, string tagName, string text) : base(null)
        {
            this.database = database;
            this.tagName = tagName;
            this.text = text;
        }

        internal override string line() => "ATTRIB " + tagName + " " + text;

        public string tag() => tagName;

        public string textString() => text;

        public void setTextString(string text)
        {
            this.text = text;
            database.modified = true;
        }
    }
}
