using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#pragma warning disable 1591, 0612, 3021, 8981
namespace chats
{
#region Messages
/// <summary>
/// A message from the chat server to a client: the answer to a request (request_id) or a message of a room
/// </summary>
public sealed class ChsOutcomingMessageDTO : pb::IMessage<ChsOutcomingMessageDTO>
    , pb::IMessage
{
  private static readonly pb::MessageParser<ChsOutcomingMessageDTO> _parser = new pb::MessageParser<ChsOutcomingMessageDTO>(() => new ChsOutcomingMessageDTO());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<ChsOutcomingMessageDTO> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    get { return global::chats.RtuAuthenticationCredentialsDTOReflection.Descriptor.MessageTypes[4]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsOutcomingMessageDTO() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsOutcomingMessageDTO(ChsOutcomingMessageDTO other) : this() {
    type_ = other.type_;
    content_ = other.content_;
    roomId_ = other.roomId_;
    requestId_ = other.requestId_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsOutcomingMessageDTO Clone() {
    return new ChsOutcomingMessageDTO(this);
  }

  /// <summary>Field number for the "type" field.</summary>
  public const int TypeFieldNumber = 1;
  private global::chats.ChsOutcomingMessageTypes type_ = global::chats.ChsOutcomingMessageTypes.UnknownOutcomingType;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::chats.ChsOutcomingMessageTypes Type {
    get { return type_; }
    set {
      type_ = value;
    }
  }

  /// <summary>Field number for the "content" field.</summary>
  public const int ContentFieldNumber = 2;
  private pb::ByteString content_ = pb::ByteString.Empty;
  /// <summary>
  /// A serialized ChsContentItemDTO (messages, ACK of ENTER), ChsErrorInfoDTO (ERROR) or nothing
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pb::ByteString Content {
    get { return content_; }
    set {
      content_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "room_id" field.</summary>
  public const int RoomIdFieldNumber = 3;
  private string roomId_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string RoomId {
    get { return roomId_; }
    set {
      roomId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "request_id" field.</summary>
  public const int RequestIdFieldNumber = 4;
  private int requestId_;
  /// <summary>
  /// The request this answers; 0 for messages the server pushes
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int RequestId {
    get { return requestId_; }
    set {
      requestId_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as ChsOutcomingMessageDTO);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(ChsOutcomingMessageDTO other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (Type != other.Type) return false;
    if (Content != other.Content) return false;
    if (RoomId != other.RoomId) return false;
    if (RequestId != other.RequestId) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    int hash = 1;
    if (Type != global::chats.ChsOutcomingMessageTypes.UnknownOutcomingType) hash ^= Type.GetHashCode();
    if (Content.Length != 0) hash ^= Content.GetHashCode();
    if (RoomId.Length != 0) hash ^= RoomId.GetHashCode();
    if (RequestId != 0) hash ^= RequestId.GetHashCode();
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
    if (Type != global::chats.ChsOutcomingMessageTypes.UnknownOutcomingType) {
      output.WriteRawTag(8);
      output.WriteEnum((int) Type);
    }
    if (Content.Length != 0) {
      output.WriteRawTag(18);
      output.WriteBytes(Content);
    }
    if (RoomId.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(RoomId);
    }
    if (RequestId != 0) {
      output.WriteRawTag(32);
      output.WriteInt32(RequestId);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (Type != global::chats.ChsOutcomingMessageTypes.UnknownOutcomingType) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Type);
    }
    if (Content.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeBytesSize(Content);
    }
    if (RoomId.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(RoomId);
    }
    if (RequestId != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(RequestId);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(ChsOutcomingMessageDTO other) {
    if (other == null) {
      return;
    }
    if (other.Type != global::chats.ChsOutcomingMessageTypes.UnknownOutcomingType) {
      Type = other.Type;
    }
    if (other.Content.Length != 0) {
      Content = other.Content;
    }
    if (other.RoomId.Length != 0) {
      RoomId = other.RoomId;
    }
    if (other.RequestId != 0) {
      RequestId = other.RequestId;
    }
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
        case 8: {
          Type = (global::chats.ChsOutcomingMessageTypes) input.ReadEnum();
          break;
        }
        case 18: {
          Content = input.ReadBytes();
          break;
        }
        case 26: {
          RoomId = input.ReadString();
          break;
        }
        case 32: {
          RequestId = input.ReadInt32();
          break;
        }
      }
    }
  }
}

#endregion
}
