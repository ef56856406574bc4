using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#pragma warning disable 1591, 0612, 3021, 8981
namespace chats
{
#region Messages
/// <summary>
/// A chat phrase (said by a user, or to a user for private phrases), or the data the server keeps for a user
/// </summary>
public sealed class ChsContentItemDTO : pb::IMessage<ChsContentItemDTO>
    , pb::IMessage
{
  private static readonly pb::MessageParser<ChsContentItemDTO> _parser = new pb::MessageParser<ChsContentItemDTO>(() => new ChsContentItemDTO());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<ChsContentItemDTO> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    get { return global::chats.RtuAuthenticationCredentialsDTOReflection.Descriptor.MessageTypes[3]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsContentItemDTO() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsContentItemDTO(ChsContentItemDTO other) : this() {
    authorId_ = other.authorId_;
    authorName_ = other.authorName_;
    text_ = other.text_;
    targetId_ = other.targetId_;
    targetName_ = other.targetName_;
    timestamp_ = other.timestamp_;
    properties_ = other.properties_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsContentItemDTO Clone() {
    return new ChsContentItemDTO(this);
  }

  /// <summary>Field number for the "author_id" field.</summary>
  public const int AuthorIdFieldNumber = 1;
  private string authorId_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string AuthorId {
    get { return authorId_; }
    set {
      authorId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "author_name" field.</summary>
  public const int AuthorNameFieldNumber = 2;
  private string authorName_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string AuthorName {
    get { return authorName_; }
    set {
      authorName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "text" field.</summary>
  public const int TextFieldNumber = 3;
  private string text_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string Text {
    get { return text_; }
    set {
      text_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "target_id" field.</summary>
  public const int TargetIdFieldNumber = 4;
  private string targetId_ = "";
  /// <summary>
  /// The receiver of a private phrase; empty for phrases said to the whole room
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string TargetId {
    get { return targetId_; }
    set {
      targetId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "target_name" field.</summary>
  public const int TargetNameFieldNumber = 5;
  private string targetName_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string TargetName {
    get { return targetName_; }
    set {
      targetName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "timestamp" field.</summary>
  public const int TimestampFieldNumber = 6;
  private long timestamp_;
  /// <summary>
  /// Unix time in milliseconds when the server received the phrase
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public long Timestamp {
    get { return timestamp_; }
    set {
      timestamp_ = value;
    }
  }

  /// <summary>Field number for the "properties" field.</summary>
  public const int PropertiesFieldNumber = 7;
  private static readonly pb::FieldCodec<global::chats.ChsKeyValueDTO> _repeated_properties_codec
      = pb::FieldCodec.ForMessage(58, global::chats.ChsKeyValueDTO.Parser);
  private readonly pbc::RepeatedField<global::chats.ChsKeyValueDTO> properties_ = new pbc::RepeatedField<global::chats.ChsKeyValueDTO>();
  /// <summary>
  /// Extra values; in the ACK of ENTER, the data stored for the user (one entry per value)
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<global::chats.ChsKeyValueDTO> Properties {
    get { return properties_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as ChsContentItemDTO);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(ChsContentItemDTO other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (AuthorId != other.AuthorId) return false;
    if (AuthorName != other.AuthorName) return false;
    if (Text != other.Text) return false;
    if (TargetId != other.TargetId) return false;
    if (TargetName != other.TargetName) return false;
    if (Timestamp != other.Timestamp) return false;
    if(!properties_.Equals(other.properties_)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    int hash = 1;
    if (AuthorId.Length != 0) hash ^= AuthorId.GetHashCode();
    if (AuthorName.Length != 0) hash ^= AuthorName.GetHashCode();
    if (Text.Length != 0) hash ^= Text.GetHashCode();
    if (TargetId.Length != 0) hash ^= TargetId.GetHashCode();
    if (TargetName.Length != 0) hash ^= TargetName.GetHashCode();
    if (Timestamp != 0L) hash ^= Timestamp.GetHashCode();
    hash ^= properties_.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    if (AuthorId.Length != 0) {
      output.WriteRawTag(10);
      output.WriteString(AuthorId);
    }
    if (AuthorName.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(AuthorName);
    }
    if (Text.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(Text);
    }
    if (TargetId.Length != 0) {
      output.WriteRawTag(34);
      output.WriteString(TargetId);
    }
    if (TargetName.Length != 0) {
      output.WriteRawTag(42);
      output.WriteString(TargetName);
    }
    if (Timestamp != 0L) {
      output.WriteRawTag(48);
      output.WriteInt64(Timestamp);
    }
    properties_.WriteTo(output, _repeated_properties_codec);
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (AuthorId.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(AuthorId);
    }
    if (AuthorName.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(AuthorName);
    }
    if (Text.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Text);
    }
    if (TargetId.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(TargetId);
    }
    if (TargetName.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(TargetName);
    }
    if (Timestamp != 0L) {
      size += 1 + pb::CodedOutputStream.ComputeInt64Size(Timestamp);
    }
    size += properties_.CalculateSize(_repeated_properties_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(ChsContentItemDTO other) {
    if (other == null) {
      return;
    }
    if (other.AuthorId.Length != 0) {
      AuthorId = other.AuthorId;
    }
    if (other.AuthorName.Length != 0) {
      AuthorName = other.AuthorName;
    }
    if (other.Text.Length != 0) {
      Text = other.Text;
    }
    if (other.TargetId.Length != 0) {
      TargetId = other.TargetId;
    }
    if (other.TargetName.Length != 0) {
      TargetName = other.TargetName;
    }
    if (other.Timestamp != 0L) {
      Timestamp = other.Timestamp;
    }
    properties_.Add(other.properties_);
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 10: {
          AuthorId = input.ReadString();
          break;
        }
        case 18: {
          AuthorName = input.ReadString();
          break;
        }
        case 26: {
          Text = input.ReadString();
          break;
        }
        case 34: {
          TargetId = input.ReadString();
          break;
        }
        case 42: {
          TargetName = input.ReadString();
          break;
        }
        case 48: {
          Timestamp = input.ReadInt64();
          break;
        }
        case 58: {
          properties_.AddEntriesFrom(input, _repeated_properties_codec);
          break;
        }
      }
    }
  }
}

#endregion
}
