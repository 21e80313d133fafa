namespace DocBox
{
	/// <summary>
	/// THalcomEnvelopeFile
	/// </summary>
	internal class THalcomEnvelopeFile : TFile
	{
		#region TContent

		/// <summary>
		/// Content of THalcomEnvelopeFile file.
		/// </summary>
		public class TContent
		{
			/// <summary>XML envelope with all UJP attributes.</summary>
			public TUjpEnvelope UjpEnvelope;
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
		public THalcomEnvelopeFile()
		{
			// Content is created empty; its UjpEnvelope stays null until a caller assigns it.
			Content = new TContent();
		}
		
		#endregion
	}
}
