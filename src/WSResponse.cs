/*
 * Holds a result's error code, error text and success flag, with shared static strings naming the
 * expected nodes and the success code.
 */
namespace SharePointBySql
{
    class WSResponse
    {

        public static string strParamSucceededCode = "0x00000000"; 
        public static string strParamRootNode = "Result";
        public static string strParamErrorCodeNode = "ErrorCode"; 
        public static string strParamErrorDescriptionNode = "ErrorText";

        public string errorCode {get; set;}
        public string errorDescription {get; set;}
        public bool succeeded { get; set; }

		/// <summary>
		/// A new response reads as failed, with empty code and text, until a caller sets these.
		/// </summary>
		public WSResponse()
		{
		    errorCode = "";
		    errorDescription = "";
		    succeeded = false;
		}

	}
}
