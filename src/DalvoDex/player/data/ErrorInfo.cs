/*
 * Keeps one process-wide error record, a code and a message, which the load and save methods clear
 * at their start and fill before rethrowing, e.g. code 12 for a failed group file read. The single
 * instance is created once by the static field, and the private constructor prevents any other.
 */
using System;


namespace DalvoDex.player.data
{
    /// <summary>
    /// エラー情報クラス
    /// </summary>
    public sealed class ErrorInfo
    {
        static readonly ErrorInfo instance = new ErrorInfo();
        public static ErrorInfo Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// エラーコード
        /// </summary>
        private int errorcode;
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        private String errormessage;

        private ErrorInfo()
        {
            errorcode = 0;
            errormessage = "";
        }

        /// <summary>
        /// Restores code 0 and an empty message, the same values the constructor sets.
        /// </summary>
        public void ClearError()
        {
            errorcode = 0;
            errormessage = "";
        }

        public void setErrorInfo(int code, String errormsg)
        {
            errorcode = code;
            errormessage = errormsg;
        }

        public int ErrorCode
        {
            get
            {
                return errorcode;
            }
        }

        public String ErrorMessage
        {
            get
            {
                return errormessage;
            }
        }
    }

}
