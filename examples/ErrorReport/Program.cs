using System;
using System.IO;
using ZalsaTro;
using ZalsaTro.IO;

namespace ErrorReport {
	/// <summary>
	/// How a caller of ZalsaTro reports an error: a user error that wraps the real cause, turned
	/// into a text report and an XML report; and a path made relative to a folder.
	/// </summary>
	static class Program {
		static void Save(string fileName) {
			try {
				File.ReadAllText(fileName);
			} catch(Exception x) {
				throw new UserException(x, "The settings in '{0}' could not be read", fileName);
			}
		}

		static void Main() {
			try {
				Save("/no/such/settings.txt");
			} catch(Exception x) {
				ErrorInfo ei = ErrorInfo.Create();
				ei.Setup(x, null);
				IErrorInfo report = ei;
				Console.WriteLine("For the user: " + report.GetExceptionMessage());
				Console.WriteLine();
				Console.WriteLine(report.GetExceptionMessages());
				Console.WriteLine();
				Console.WriteLine(x.ToErrorXmlEl());
			}
			Console.WriteLine();
			Console.WriteLine("Relative path: " + PathUtils.GetRelativePath("/home/user/docs/words/german.wdt", "/home/user/apps/wortschatz"));
		}
	}
}
