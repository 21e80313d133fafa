using System;

namespace DocBox
{
	/// <summary>
	/// TPanteonRacFile
	/// </summary>
	internal class TPanteonRacFile : TFile
	{
		#region DocumentFunction

		/// <summary>
		/// DocumentFunction
		/// </summary>
		public enum DocumentFunction
		{
			/// <summary>Original</summary>
			Original 	= 4,
			/// <summary>Duplicate</summary>
			Duplicate 	= 3,
			/// <summary>Replacement</summary>
			Replacement = 2,
			/// <summary>Cancel</summary>
			Cancel 		= 1,
			/// <summary>Unknown</summary>
			Unknown 	= 0,
			/// <summary>Copy</summary>
			Copy 		= 5
		}

		#endregion

		#region TContent

		/// <summary>
		/// Content of TPanteonRacFile file.
		/// </summary>
		public class TContent
		{
			/// <summary>E-Slog document</summary>
			public ESlog.TDocument ESlogDocument;

			/// <summary>Document Function</summary>
			public DocumentFunction DocumentFunction;

			/// <summary>XML envelope with all UJP attributes.</summary>
			public TUjpEnvelope UjpEnvelope;

			/// <summary>SenderGLN.</summary>
			public string SenderGLN;

            /// <summary>ReceiverGLN</summary>
            public string ReceiverGLN;

			/// <summary>OrderNumber.</summary>
			public string OrderNumber;

			/// <summary>OrderDate.</summary>
			public DateTime OrderDate;
			
			/// <summary>Constructor</summary>
			public TContent()
			{
				// 1970-01-01 marks that no order date was given, instead of DateTime.MinValue.
				// Code reading OrderDate must treat this value as "not set".
				OrderDate = new DateTime( 1970, 1, 1 );
			}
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
		public TPanteonRacFile()
		{
			// Content is created here, so it is never null after construction, though its
			// reference fields are still null.
			Content = new TContent();
		}
		
		#endregion
	}
}
