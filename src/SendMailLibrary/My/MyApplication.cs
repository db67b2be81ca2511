using System.CodeDom.Compiler;
using System.ComponentModel;

namespace SendMailLibrary.My;

[GeneratedCode("MyTemplate", "8.0.0.0")]
[EditorBrowsable(EditorBrowsableState.Never)]
internal class MyApplication : Microsoft.VisualBasic.ApplicationServices.ApplicationBase
{
}
