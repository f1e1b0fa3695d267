// Stands in for Aspose.Words (paid library): only its licence call, which always refuses.
using System;
using System.IO;

namespace Aspose.Words
{
	public class License
	{
		public void SetLicense(Stream stream) => throw new InvalidOperationException("Licence refused.");
	}
}
