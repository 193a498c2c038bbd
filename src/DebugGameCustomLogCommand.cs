/*
 * Debug command that carries a list of custom log entries, each an entry type and a uid, and
 * passes them to the game during replay through SetReplayCustomLogs. Normal Process only advances
 * the timestamp in DEFAULT playback mode and reports success. The list is written with EncodeList,
 * and the nested Entry struct defines each entry's byte layout.
 */
using System.Collections.Generic;

public class DebugGameCustomLogCommand : UserCommand {
    public List<DebugGameCustomLogCommand.Entry> entries;

    public override byte byteTypeId { get { return 206; } set { } }

    public DebugGameCustomLogCommand() { }
    public DebugGameCustomLogCommand(List<DebugGameCustomLogCommand.Entry> entries) {
        this.entries = entries;
    }

    public override bool Process()
    {
        if(Game.instance.playbackMode == Game.PlaybackMode.DEFAULT) {
            this.timestamp++; // Increment the timestamp only when recording
        }
        return true;
    }

    public override void ProcessReplay() {
        Game.instance.SetReplayCustomLogs(this.entries);
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - entries: {1}", base.ToString(), entries.PrintInlineList());
    }

	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.EncodeList(this.entries, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        // Bundles below version 892 hold a single string instead of entries. It is read only to
        // move the offset past it and is then discarded, so entries is not set.
        if(CoreManager.instance.currentDeserialiseBundleVersion < 892) {
            string deprecatedMessage;
            offset = DataEncoder.Decode(out deprecatedMessage, buffer, offset);
        }
        else {
            offset = DataEncoder.DecodeList<DebugGameCustomLogCommand.Entry>(out this.entries, buffer, offset);
        }
	    return base.Deserialise(buffer, offset);
	}

    /// <summary>
    /// Each entry is written as one byte for the type followed by the uid, so EntryType values must
    /// fit in a byte.
    /// </summary>
    public struct Entry : ISerialisable {
        public EntryType type;
        public int uid;
        /// <summary>
        /// Two entries are equal only when both type and uid match.
        /// </summary>
        public bool Equals(DebugGameCustomLogCommand.Entry other) {
            return type == other.type && uid == other.uid;
        }
        public int Serialise(byte[] buffer, int offset) {
            offset = DataEncoder.Encode((byte)type, buffer, offset);
            offset = DataEncoder.Encode(uid, buffer, offset);
            return offset;
        }
        public int Deserialise(byte[] buffer, int offset) {
            byte entryTypeCode;
            offset = DataEncoder.Decode(out entryTypeCode, buffer, offset);
            // The byte is cast straight back to EntryType, so a code with no named member is kept
            // as it is.
            type = (EntryType)entryTypeCode;
            offset = DataEncoder.Decode(out uid, buffer, offset);
            return offset;
        }
    }

    public enum EntryType {
        CreateBuilding,
        ForestrCompleteWorking,
    }
}
