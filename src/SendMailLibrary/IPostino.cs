/*
 * Contract that APostino implements, with two InviaMail overloads that return bool and take a ref
 * string err, plus settable recipient, text and attachment properties.
 */
using System.Collections.Generic;

namespace SendMailLibrary
{
    public interface IPostino
    {
        bool InviaMail(ref string err);
        bool InviaMail(string tempPathFileFromStampa, ref string err);
        string MailTo { get; set; }
        string CC { get; set; }
        string CCN { get; set; }
        string Oggetto { get; set; }
        string Testo { get; set; }
        List<string> FileAllegati { get; set; }
        string NomeFile { get; set; }
    }
}
