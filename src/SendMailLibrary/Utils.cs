using System.IO;
using Obretor.Net.Tools.SDK.Core;

namespace SendMailLibrary
{
	public abstract class Utils
	{
		protected Utils()
		{
		}

		/// <summary>
		/// Tells the printing program that the request's mail went out: an empty file in the temp
		/// folder, named like the request file with the extension ".sem".
		/// </summary>
		public static void CreaSemaforoXStampa(string tempDirPath, string inputFilePath)
		{
			string semaforoFilePath = PathsUtils.CombineWinPath(tempDirPath, Path.GetFileNameWithoutExtension(inputFilePath) + ".sem");
			File.Create(semaforoFilePath).Dispose();
		}
	}
}
