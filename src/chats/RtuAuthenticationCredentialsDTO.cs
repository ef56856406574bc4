/*
 * Protocol Buffers message holding the credentials a client sends for RTU authentication: a global
 * token message (field 1), room id (2), name (3) and repeated key-value attributes (4). Strings
 * default to empty and reject null, while the token stays null until set or read. WriteTo and
 * CalculateSize skip fields at their defaults. MergeFrom on a stream dispatches on each wire tag
 * and keeps unrecognized fields so WriteTo emits them again. The copy constructor behind Clone
 * deep-copies the token, the list and the unknown fields.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#pragma warning disable 1591, 0612, 3021, 8981
namespace chats
{
#region Messages
/// <summary>
/// Credentials specified by the client on RTU authentication
/// </summary>
public sealed class RtuAuthenticationCredentialsDTO : pb::IMessage<RtuAuthenticationCredentialsDTO>
    , pb::IMessage
{
  /// <summary>
  /// Shared parser; each parse starts from a new empty instance made by this factory.
  /// </summary>
  private static readonly pb::MessageParser<RtuAuthenticationCredentialsDTO> _parser = new pb::MessageParser<RtuAuthenticationCredentialsDTO>(() => new RtuAuthenticationCredentialsDTO());
  /// <summary>
  /// Fields read from input under tags this message does not know; null until one arrives.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<RtuAuthenticationCredentialsDTO> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    get { return global::chats.RtuAuthenticationCredentialsDTOReflection.Descriptor.MessageTypes[0]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  private global::chats.ChsGlobalTokenDTO globalToken_;
  /// <summary>Field number for the "global_token" field.</summary>
  public const int GlobalTokenFieldNumber = 1;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ChsGlobalTokenDTO GlobalToken {
    get { return globalToken_; }
    set {
      globalToken_ = value;
    }
  }

  /// <summary>Field number for the "room_id" field.</summary>
  public const int RoomIdFieldNumber = 2;
  private string roomId_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string RoomId {
    get { return roomId_; }
    set {
      // Null throws through ProtoPreconditions, so these strings are never null, which the Length
      // checks below rely on.
      roomId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "name" field.</summary>
  public const int NameFieldNumber = 3;
  private string name_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string Name {
    get { return name_; }
    set {
      name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "attributes" field.</summary>
  public const int AttributesFieldNumber = 4;
  /// <summary>
  /// Tag 34 is field 4 with wire type 2, length-delimited: (4 &lt;&lt; 3) | 2.
  /// </summary>
  private static readonly pb::FieldCodec<global::chats.ChsKeyValueDTO> _repeated_attributes_codec
      = pb::FieldCodec.ForMessage(34, global::chats.ChsKeyValueDTO.Parser);
  /// <summary>
  /// Readonly: callers change the contents through Attributes, not the list itself; only the copy
  /// constructor assigns a new one.
  /// </summary>
  private readonly pbc::RepeatedField<global::chats.ChsKeyValueDTO> attributes_ = new pbc::RepeatedField<global::chats.ChsKeyValueDTO>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<global::chats.ChsKeyValueDTO> Attributes {
    get { return attributes_; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public RtuAuthenticationCredentialsDTO() {
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public RtuAuthenticationCredentialsDTO(RtuAuthenticationCredentialsDTO other) : this() {
    // The token and list are cloned, not shared, so changing the copy leaves the source as it was.
    globalToken_ = other.globalToken_ != null ? other.globalToken_.Clone() : null;
    roomId_ = other.roomId_;
    name_ = other.name_;
    attributes_ = other.attributes_.Clone();
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public RtuAuthenticationCredentialsDTO Clone() {
    return new RtuAuthenticationCredentialsDTO(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as RtuAuthenticationCredentialsDTO);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(RtuAuthenticationCredentialsDTO other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (!object.Equals(GlobalToken, other.GlobalToken)) return false;
    if (RoomId != other.RoomId) return false;
    if (Name != other.Name) return false;
    if(!attributes_.Equals(other.attributes_)) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // Fields at their defaults are left out of the hash, matching how WriteTo omits them.
    int hash = 1;
    if (globalToken_ != null) hash ^= GlobalToken.GetHashCode();
    if (RoomId.Length != 0) hash ^= RoomId.GetHashCode();
    if (Name.Length != 0) hash ^= Name.GetHashCode();
    hash ^= attributes_.GetHashCode();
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
    if (globalToken_ != null) {
      // Tag bytes 10, 18 and 26 are fields 1, 2 and 3, each with wire type 2: field number shifted
      // left by 3, OR 2.
      output.WriteRawTag(10);
      output.WriteMessage(GlobalToken);
    }
    if (RoomId.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(RoomId);
    }
    if (Name.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(Name);
    }
    // Writes one tagged entry per attribute; an empty list writes nothing.
    attributes_.WriteTo(output, _repeated_attributes_codec);
    if (_unknownFields != null) {
      _unknownFields.WriteTo(output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    int size = 0;
    if (globalToken_ != null) {
      // Each one-byte tag adds 1 to its length-prefixed value; for example RoomId "ab" adds 1 + 1
      // for the length + 2 bytes = 4.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(GlobalToken);
    }
    if (RoomId.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(RoomId);
    }
    if (Name.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
    }
    size += attributes_.CalculateSize(_repeated_attributes_codec);
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(RtuAuthenticationCredentialsDTO other) {
    if (other == null) {
      return;
    }
    if (other.globalToken_ != null) {
      if (globalToken_ == null) {
        globalToken_ = new global::chats.ChsGlobalTokenDTO();
      }
      GlobalToken.MergeFrom(other.GlobalToken);
    }
    if (other.RoomId.Length != 0) {
      RoomId = other.RoomId;
    }
    if (other.Name.Length != 0) {
      Name = other.Name;
    }
    attributes_.Add(other.attributes_);
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    uint tag;
    // ReadTag returns 0 at the end of input, which ends the loop.
    while ((tag = input.ReadTag()) != 0) {
      switch(tag) {
        default:
          // Unrecognized tags are kept rather than dropped, and WriteTo writes them back out.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, input);
          break;
        case 10: {
          // A token seen again merges into the one already read instead of replacing it.
          if (globalToken_ == null) {
            globalToken_ = new global::chats.ChsGlobalTokenDTO();
          }
          input.ReadMessage(globalToken_);
          break;
        }
        case 18: {
          RoomId = input.ReadString();
          break;
        }
        case 26: {
          Name = input.ReadString();
          break;
        }
        case 34: {
          // Appends entries, so repeated occurrences accumulate.
          attributes_.AddEntriesFrom(input, _repeated_attributes_codec);
          break;
        }
      }
    }
  }
}

#endregion
}
