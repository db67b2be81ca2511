/*
 * Exposes the shared settings object as My.Settings; every read goes through MySettings.Default,
 * which registers the save-on-shutdown handler on first use.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace SendMail.My;

[StandardModule]
[DebuggerNonUserCode]
[HideModuleName]
internal sealed class MySettingsProperty
{
	[System.ComponentModel.Design.HelpKeyword("My.Settings")]
	internal static MySettings Settings => MySettings.Default;
}
