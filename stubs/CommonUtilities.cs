// Stand-in for the Baseband Studio host's framework (Agilent.BasebandStudio.N5103.CommonUtilities):
// a small working replacement with the members that BerController and BerModel call,
// plus what a host needs to read the statuses and messages back.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Agilent.BasebandStudio.N5103.CommonUtilities
{
    public abstract class Controller
    {
        public Model ControllerModel { get; set; }

        public virtual StatusMonitorModel StatusMonitorModel { get; set; }

        public MessageMonitorModel MessageMonitorModel { get; set; }

        public virtual void PostLoad()
        {
        }
    }

    public abstract class Model
    {
        public event EventHandler<ModelEventArgs> ModelChanged;

        public Model()
        {
        }

        [XmlIgnore]
        public bool IsDirty { get; set; }

        protected void ModelHasChanged(object sender, ModelEventArgs e)
        {
            if (ModelChanged != null)
            {
                ModelChanged(sender, e);
            }
        }

        public abstract void Copy(Model m);
    }

    public enum EventType
    {
        Other
    }

    public class ModelEventArgs : EventArgs
    {
        public ModelEventArgs(EventType type)
        {
            Type = type;
        }

        public EventType Type { get; private set; }
    }

    public enum BerParam
    {
        ScramblingCode,
        DPCCHSlotFormat,
        DPDCHSlotFormat,
        DPCCHDataType,
        NumberOfBitsOrBlocks,
        PassFailLimit,
        TargetChannel,
        MeastumentType,
        AutoMode,
        FrameTriggerDelay,
        TotalBitsBlocks,
        ErrorBitsBlocks,
        BEROrBLERResult,
        PassFailResult,
        PilotBERResult
    }

    public class BerEventArgs : ModelEventArgs
    {
        public BerEventArgs(BerParam param)
            : base(EventType.Other)
        {
            Param = param;
        }

        public BerParam Param { get; private set; }
    }

    public class Status
    {
        private static int _lastID = 0;
        private readonly string _id;

        public Status(string category, string name, string description, string value)
        {
            _id = "status" + System.Threading.Interlocked.Increment(ref _lastID);
            Category = category;
            Name = name;
            Description = description;
            Value = value;
        }

        public string Category { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Value { get; set; }

        public string getID()
        {
            return _id;
        }
    }

    public class StatusMonitorModel
    {
        private readonly List<Status> _statuses = new List<Status>();

        public IList<Status> Statuses
        {
            get { return _statuses.AsReadOnly(); }
        }

        public void AddStatus(Status s)
        {
            _statuses.Add(s);
        }

        public void UpdateStatus(string id, string value)
        {
            _statuses.Find(s => s.getID() == id).Value = value;
        }
    }

    public enum MessageType
    {
        Information,
        Error
    }

    public class Message
    {
        public Message(object source, string text, DateTime time, MessageType type)
        {
            Source = source;
            Text = text;
            Time = time;
            Type = type;
        }

        public object Source { get; private set; }
        public string Text { get; private set; }
        public DateTime Time { get; private set; }
        public MessageType Type { get; private set; }
    }

    public class MessageMonitorModel
    {
        private readonly List<Message> _messages = new List<Message>();

        public IList<Message> Messages
        {
            get { return _messages.AsReadOnly(); }
        }

        public void PostMessage(Message m)
        {
            _messages.Add(m);
        }
    }
}
