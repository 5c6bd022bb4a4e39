// Stand-in for the missing torneTec.Veos.Libraries.VeosCore library: only the members ComponentFoundation uses.
using System;
using System.Collections.Generic;

namespace torneTec.Veos.Libraries.VeosCore.MessageHandling
{
    public enum Severity
    {
        Error,
        Fatal
    }

    public enum DialogFormat
    {
        AllExceptWorkspace
    }

    public enum VeosMessageType
    {
        Message
    }

    /// <summary>
    /// A message that can be submitted to the <see cref="VeosMessageForwarder"/>.
    /// </summary>
    public interface IVeosBaseMessage
    {
    }

    public class VeosBaseMessage : IVeosBaseMessage
    {
        private readonly List<string> parameters = new List<string>();

        public VeosBaseMessage(Severity severity)
        {
            this.Severity = severity;
        }

        public Severity Severity { get; }

        public string ModuleName { get; set; }

        public byte MainModuleNumber { get; set; }

        public ushort SubModuleNumber { get; set; }

        public int MessageCode { get; set; }

        public DialogFormat DialogFormat { get; set; }

        public void AddParameter(string parameter)
        {
            this.parameters.Add(parameter);
        }

        /// <summary>
        /// Adds a parameter naming a file the reader can open.
        /// </summary>
        public void AddParameterFileLink(string filePath)
        {
            this.parameters.Add("file:" + filePath);
        }

        public override string ToString()
        {
            return $"{this.Severity} {this.ModuleName} {this.MainModuleNumber}.{this.SubModuleNumber} #{this.MessageCode}: {string.Join(" | ", this.parameters)}";
        }
    }

    public class VeosBaseMessageEventArgs : EventArgs
    {
        public VeosBaseMessageEventArgs(IVeosBaseMessage message, VeosMessageType messageType)
        {
            this.Message = message;
            this.MessageType = messageType;
        }

        public IVeosBaseMessage Message { get; }

        public VeosMessageType MessageType { get; }
    }

    /// <summary>
    /// Hands every submitted message on to the subscribers of <see cref="MessageSubmitted"/>.
    /// </summary>
    public class VeosMessageForwarder
    {
        public static VeosMessageForwarder Default { get; } = new VeosMessageForwarder();

        public event EventHandler<VeosBaseMessageEventArgs> MessageSubmitted;

        public void Submit(IVeosBaseMessage message)
        {
            this.Submit(message, VeosMessageType.Message);
        }

        public void Submit(IVeosBaseMessage message, VeosMessageType messageType)
        {
            this.MessageSubmitted?.Invoke(this, new VeosBaseMessageEventArgs(message, messageType));
        }
    }
}
