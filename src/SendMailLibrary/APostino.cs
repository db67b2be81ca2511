/*
 * Abstract base for IPostino implementations that keeps every interface property in a plain
 * backing field and leaves both InviaMail overloads to subclasses. TempDirectoryPath and
 * MailFormat are fixed by the constructor and reach subclasses as protected fields. The other
 * values reach subclasses only through the public properties.
 */
using System.Collections.Generic;

namespace SendMailLibrary
{
    public abstract class APostino : IPostino
    {
        protected string _TempDirectoryPath = string.Empty;
        /// <summary>
        /// The constructor always overwrites this initial empty string, and stores null if null is
        /// passed.
        /// </summary>
        protected string _MailFormat = string.Empty;
        private string _MailTo;
        private string _CC;
        private string _CCN;
        private string _Oggetto;
        private string _Testo;
        /// <summary>
        /// Starts null because nothing creates the list, so a caller must assign one before adding
        /// entries through FileAllegati.
        /// </summary>
        private List<string> _FileAllegati;
        private string _NomeFile;

        #region IPostino Membri di

        public abstract bool InviaMail(string tempPathFileFromStampa, ref string err);

        public abstract bool InviaMail(ref string err);

        public string MailTo { get { return _MailTo; } set { _MailTo = value; } }
        public string CC { get { return _CC; } set { _CC = value; } }
        public string CCN { get { return _CCN; } set { _CCN = value; } }
        public string Oggetto { get { return _Oggetto; } set { _Oggetto = value; } }
        public string Testo { get { return _Testo; } set { _Testo = value; } }
        public List<string> FileAllegati { get { return _FileAllegati; } set { _FileAllegati = value; } }
        public string NomeFile { get { return _NomeFile; } set { _NomeFile = value; } }

        public string TempDirectoryPath { get { return _TempDirectoryPath; } }
        public string MailFormat { get { return _MailFormat; } }

        /// <summary>
        /// Being protected, this constructor runs only from concrete subclasses, and it stores both
        /// arguments without checks.
        /// </summary>
        protected APostino(string TempDirectoryPath, string MailFormat)
        {
            _TempDirectoryPath = TempDirectoryPath;
            _MailFormat = MailFormat;
        }

        #endregion
    }
}
