/*
 * Defines the document-item model and a factory that hands it out as IDocumentItem. DocumentItem
 * keeps a TypeExt struct in step with its Type and Name setters, so TypeExtension always reflects
 * the last values set through them.
 */
using System;
using MineVik.DataModel.Core.Documents;

namespace MineVik.DataModel.Documents
{
    public class DataModelFactory
    {
        public  static IDocumentItem GetDocumentItem()
        {
            return new DocumentItem();
        }
    }


    public class DocumentItem2
    {
        public long FileSize { get;set;}

        public string Filename { get; set; }

        public string Extension { get; set; }

        public string WebPath { get; set; }

        public string DocumentShareID { get; set; }

    }

    public class DocumentItem : IDocumentItem
    {
        string _type;
        string _name;
        /// <summary>
        /// A struct, so TypeExtension's getter returns a copy; changing fields on that copy leaves
        /// this item unchanged.
        /// </summary>
        TypeExt _TypeExtension;

        public string EntityID { get; set; }
        public string DocumentShareID { get; set; }
        public long FileSize { get; set; }

        public Core.enumEntityType EntityType { get; set; }

        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                _TypeExtension.type = _type;
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                // Path.GetExtension keeps the dot, so "scan.pdf" gives ".pdf", while a name
                // without one gives an empty string.
                _TypeExtension.extension = System.IO.Path.GetExtension(_name);
            }
        }

        public string Path { get; set; }

        public TypeExt TypeExtension
        {
            get { return _TypeExtension; }
            set { _TypeExtension = value; }
        }

        public struct TypeExt
        {
            public string type;
            public string extension;
        }

        public override string ToString()
        {
            // Items whose Type is "D" display bracketed, so "Reports" shows as "[Reports]".
            if (Type == "D")
                return "[" + Name + "]";

            return Name;
        }

    }
}
