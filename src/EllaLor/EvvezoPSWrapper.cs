// EvvezoPSWrapper.cs
// implements a class to wrap access to Adobe Photoshop

using System;
using System.Runtime.InteropServices;

namespace EllaLor
{
    public class EvvezoPSWrapper
    {
        #region Non-Error Access
        public static int OpenDocuments()
        {
            try {
                return App.Documents.Count;
            }
            catch (COMException) {
                // A COM failure is reported as zero open documents.
                return 0;
            }
        }

        public static bool SetContextFilename(string ContextFilename)
        {
            try {
                // The context filename is kept in the active document's Instructions metadata
                // field.
                App.ActiveDocument.Info.Instructions = ContextFilename;
                return true;
            }
            catch (COMException ce) {
                Console.WriteLine("Failed to apply meta data: " + Environment.NewLine + ce.ToString());
                return false;
            }
        }

        public static string GetContextFilename()
        {
            try {
                return App.ActiveDocument.Info.Instructions;
            }
            catch (COMException ce) {
                Console.WriteLine("Failed to retrieve meta data: " + Environment.NewLine + ce.ToString());
            }
            // A failed read and an unset field both return an empty string.
            return "";
        }
        #endregion
         
        #region Private members
        // Last object handed out by the App accessor
        private static object m_App = null;

        // Photoshop version suffix used for the ProgIDs, with a leading '.':
        // 55 - version 12.1.0
        // 60 - any 13.x version
        // otherwise the major version number
        private static string m_Version = "";

        /// <summary>
        /// Evaluate the connection state and build a diagnostic message for failures.
        /// </summary>
        /// <param name="State">The state to consider.</param>
        /// <param name="ExtendedInfo">Additional information associated with the state code.</param>
        private static void ReportConnectionState(PhotoshopConnectionState State, string ExtendedInfo)
        {
            bool AbortExecution = true;
            switch (State) {
                case PhotoshopConnectionState.PS_CONNECTION_COMPATIBLE_FAILED:
                    // Without any version text the message stays empty.
                    if (ExtendedInfo.Length > 0) {
                        ExtendedInfo = "Was unable to locate a compatible version of Photoshop. " +
                            "Found the following installed version of Photoshop: " + ExtendedInfo;
                    }
                    break;

                case PhotoshopConnectionState.PS_CONNECTION_INSTANCE_OK:
                    // This is the only state that clears the abort flag.
                    AbortExecution = false;
                    break;

                case PhotoshopConnectionState.PS_CONNECTION_VERSION_ISSUE:
                case PhotoshopConnectionState.PS_CONNECTION_FAILED:
                case PhotoshopConnectionState.PS_CONNECTION_INSTANCE_ALLOCATION_FAILED:
                case PhotoshopConnectionState.PS_CONNECTION_INSTANCE_INVALID:
                default:
                    break;
            }
            if (AbortExecution) {
                throw new COMException(ExtendedInfo);
            }
        }

        /// <summary>
        /// Retrieve the Photoshop.Application instance and version details.
        /// Detect any process errors and report their state.
        /// </summary>
        /// <returns>
        /// Application.Object on return
        /// State set to one of the PhotoshopConnectionState enum values 
        /// ExtendedInfo can be examined for non-success return to build a diagnostic message.
        /// </returns>
	    private static object GetApplication(ref PhotoshopConnectionState State, ref string ExtendedInfo)
        {
            // Reset first so that a failed attempt never leaves an earlier version suffix behind.
            // Any path that does not set a state reports a plain connection failure.
            m_Version = "";
            ExtendedInfo = "";
            State = PhotoshopConnectionState.PS_CONNECTION_FAILED;
            try {
                // With throwOnError true, an unregistered ProgID raises a COMException instead of
                // returning null, so it ends in the catch below.
                dynamic app = Activator.CreateInstance(Type.GetTypeFromProgID("Photoshop.Application", true));

                if (app != null) {
                    string PhotoshopVersion = app.Version;

                    if (PhotoshopVersion == "12.1.0") {
                        m_Version = "55";
                    }
                    else if (PhotoshopVersion.StartsWith("13.")) {
                        m_Version = "60";
                    }
                    else {
                        // Use the major version number.
                        m_Version = PhotoshopVersion.Split('.')[0];
                    }

                    // The length is zero when the version text starts with '.'. A version with no
                    // '.' at all is used whole, so "14" gives ".14".
                    if (m_Version.Length == 0) {
                        ExtendedInfo = PhotoshopVersion;
                        State = PhotoshopConnectionState.PS_CONNECTION_COMPATIBLE_FAILED;
                        return null;
                    }

                    // The dot is added only after the empty check. For example "13.0.1" becomes
                    // ".60", and "14.2" becomes ".14" with ExtendedInfo ".14(14.2)".
                    m_Version = "." + m_Version;
                    ExtendedInfo = m_Version + "(" + PhotoshopVersion + ")";
                    State = PhotoshopConnectionState.PS_CONNECTION_INSTANCE_OK;
                    return app;
                }
                State = PhotoshopConnectionState.PS_CONNECTION_INSTANCE_ALLOCATION_FAILED;
                return null;
            }
            catch (COMException ce) {
                ExtendedInfo = ce.ToString();
                State = PhotoshopConnectionState.PS_CONNECTION_FAILED;
                return null;
            }
        }
        #endregion

        // Photoshop State.
        private enum PhotoshopConnectionState
        {
            PS_CONNECTION_INSTANCE_OK = 0,      /*!< Instance can be safely used */
            PS_CONNECTION_COMPATIBLE_FAILED = 2,    /*!< Was unable to locate compatible version of Photoshop */
            PS_CONNECTION_VERSION_ISSUE = 3,        /*!< Version of Photoshop includes major incompatibility */
            PS_CONNECTION_INSTANCE_INVALID = 4,         /*!< Instance is no longer valid */
            PS_CONNECTION_INSTANCE_ALLOCATION_FAILED = 5,   /*!< Failed to allocate new instance */
            PS_CONNECTION_FAILED = 6,   /*!< Unable to connect to Photoshop */
        }

        #region Accessors
        public static dynamic App
        {
            get
            {
                PhotoshopConnectionState State = PhotoshopConnectionState.PS_CONNECTION_FAILED;
                string ExtendedInfo = "";
                object NewApp = GetApplication(ref State, ref ExtendedInfo);
                ReportConnectionState(State, ExtendedInfo);
                m_App = NewApp;
                return m_App;
            }
        }
        public static object Version
        {
            get
            {
                // m_Version is set by GetApplication, so connect first when it is still empty;
                // a failed connection throws there. For example ".60" gives 60.
                if (m_Version.Length == 0) {
                    _ = App;
                }
                return int.Parse(m_Version.Substring(1)); // remove the leading '.'
            }
        }
        public static object GetActionDescriptor()
        {
            // Before any successful GetApplication, m_Version is empty and the ProgID has no
            // version suffix.
            return Activator.CreateInstance(Type.GetTypeFromProgID("Photoshop.ActionDescriptor" + m_Version, true));
        }
        public static object GetActionReference()
        {
            return Activator.CreateInstance(Type.GetTypeFromProgID("Photoshop.ActionReference" + m_Version, true));
        }
        public static object GetActionList()
        {
            return Activator.CreateInstance(Type.GetTypeFromProgID("Photoshop.ActionList" + m_Version, true));
        }
        #endregion

    }
}
