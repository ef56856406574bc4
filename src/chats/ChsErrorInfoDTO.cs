using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#pragma warning disable 1591, 0612, 3021, 8981
namespace chats
{
#region Messages
/// <summary>
/// Content of an ERROR answer: what went wrong with the request
/// </summary>
public sealed class ChsErrorInfoDTO : pb::IMessage<ChsErrorInfoDTO>
    , pb::IMessage
{
  private static readonly pb::MessageParser<ChsErrorInfoDTO> _parser = new pb::MessageParser<ChsErrorInfoDTO>(() => new ChsErrorInfoDTO());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<ChsErrorInfoDTO> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    get { return global::chats.RtuAuthenticationCredentialsDTOReflection.Descriptor.MessageTypes[5]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsErrorInfoDTO() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsErrorInfoDTO(ChsErrorInfoDTO other) : this() {
    errorType_ = other.errorType_;
    code_ = other.code_;
    payload_ = other.payload_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsErrorInfoDTO Clone() {
    return new ChsErrorInfoDTO(this);
  }

  /// <summary>Field number for the "error_type" field.</summary>
  public const int ErrorTypeFieldNumber = 1;
  private global::chats.ChsErrorTypes errorType_ = global::chats.ChsErrorTypes.Unknown;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::chats.ChsErrorTypes ErrorType {
    get { return errorType_; }
    set {
      errorType_ = value;
    }
  }

  /// <summary>Field number for the "code" field.</summary>
  public const int CodeFieldNumber = 2;
  private int code_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int Code {
    get { return code_; }
    set {
      code_ = value;
    }
  }

  /// <summary>Field number for the "payload" field.</summary>
  public const int PayloadFieldNumber = 3;
  private pb::ByteString payload_ = pb::ByteString.Empty;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pb::ByteString Payload {
    get { return payload_; }
    set {
      payload_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as ChsErrorInfoDTO);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(ChsErrorInfoDTO other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (ErrorType != other.ErrorType) return false;
    if (Code != other.Code) return false;
    if (Payload != other.Payload) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    int hash = 1;
    if (ErrorType != global::chats.ChsErrorTypes.Unknown) hash ^= ErrorType.GetHashCode();
    if (Code != 0) hash ^= Code.GetHashCode();
    if (Payload.Length != 0) hash ^= Payload.GetHashCode();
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
    if (ErrorType != global::chats.ChsErrorTypes.Unknown) {
      output.WriteRawTag(8);
      output.WriteEnum((int) ErrorType);
    }
    if (Code != 0) {
      output.WriteRawTag(16);
      output.WriteInt32(Code);
    }
    if (Payload.Length != 0) {
      output.WriteRawTag(26);
      output.WriteBytes(Payload);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (ErrorType != global::chats.ChsErrorTypes.Unknown) {
      size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) ErrorType);
    }
    if (Code != 0) {
      size += 1 + pb::CodedOutputStream.ComputeInt32Size(Code);
    }
    if (Payload.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeBytesSize(Payload);
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(ChsErrorInfoDTO other) {
    if (other == null) {
      return;
    }
    if (other.ErrorType != global::chats.ChsErrorTypes.Unknown) {
      ErrorType = other.ErrorType;
    }
    if (other.Code != 0) {
      Code = other.Code;
    }
    if (other.Payload.Length != 0) {
      Payload = other.Payload;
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
          ErrorType = (global::chats.ChsErrorTypes) input.ReadEnum();
          break;
        }
        case 16: {
          Code = input.ReadInt32();
          break;
        }
        case 26: {
          Payload = input.ReadBytes();
          break;
        }
      }
    }
  }
}

#endregion
}
