using System.Security.Cryptography.X509Certificates;

namespace DocBox
{
	/// <summary>
	/// TESlogDocumentFile
	/// </summary>
	internal class TESlogDocumentFile : TFile
	{
		#region TContent

		/// <summary>
		/// Content of TESlogDocumentFile file.
		/// </summary>
		public class TContent
		{
			/// <summary>E-Slog certificate</summary>
			public X509Certificate2 Certificate;

			/// <summary>E-Slog document</summary>
			public ESlog.TDocument ESlogDocument;
		}

		#endregion

		#region Public Variables
		
		/// <summary>Content</summary>
		public TContent Content;

		#endregion

		#region Constructor & Destructor
		
		/// <summary>
		/// Constructor
		/// </summary>
		public TESlogDocumentFile()
		{
			// Content is created with the certificate and document both null; a caller must set
			// them.
			Content = new TContent();
		}
		
		#endregion
	}
}
