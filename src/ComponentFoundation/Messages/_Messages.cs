/*
 * Defines two ComponentFoundation messages that share the same module numbers and dialog format.
 * They differ only in severity, message code and how their single parameter is attached.
 */
using torneTec.Veos.Libraries.VeosCore.MessageHandling;

namespace torneTec.Veos.Components.ComponentFoundation.Messages
{
    public class ComponentInstantiationFailedMessage
        : VeosBaseMessage
    {
        public ComponentInstantiationFailedMessage(string errorMessage)
            : base(Severity.Error)
        {
            base.ModuleName = "ComponentFoundation";
            base.MainModuleNumber = 99;
            base.SubModuleNumber = 1510;
            base.MessageCode = 1;
            DialogFormat = DialogFormat.AllExceptWorkspace;

            // The error text becomes the message's only parameter.
            AddParameter(errorMessage);
        }
    }
    public class StartupFailureMessage
        : VeosBaseMessage
    {
        public StartupFailureMessage(string logFilePath)
            : base(Severity.Fatal)
        {
            base.ModuleName = "ComponentFoundation";
            base.MainModuleNumber = 99;
            base.SubModuleNumber = 1510;
            base.MessageCode = 3;
            DialogFormat = DialogFormat.AllExceptWorkspace;

            // The log path is attached as a file link rather than as plain text.
            AddParameterFileLink(logFilePath);
        }
    }
}
