using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#pragma warning disable 1591, 0612, 3021, 8981
namespace chats
{
/// <summary>Holder for reflection information of the chat protocol messages (package "chats")</summary>
public static partial class RtuAuthenticationCredentialsDTOReflection
{
  #region Descriptor
  /// <summary>File descriptor for RtuAuthenticationCredentialsDTO.proto</summary>
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  private static pbr::FileDescriptor descriptor;

  static RtuAuthenticationCredentialsDTOReflection() {
    byte[] descriptorData = pb::MessageExtensions.ToByteArray(BuildFileDescriptorProto());
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { },
        new pbr::GeneratedClrTypeInfo(new[] { typeof(global::chats.ChsOutcomingMessageTypes), typeof(global::chats.ChsErrorTypes), }, null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::chats.RtuAuthenticationCredentialsDTO), global::chats.RtuAuthenticationCredentialsDTO.Parser, new[]{ "GlobalToken", "RoomId", "Name", "Attributes" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsGlobalTokenDTO), global::chats.ChsGlobalTokenDTO.Parser, new[]{ "UserId", "Token" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsKeyValueDTO), global::chats.ChsKeyValueDTO.Parser, new[]{ "Key", "Value" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsContentItemDTO), global::chats.ChsContentItemDTO.Parser, new[]{ "AuthorId", "AuthorName", "Text", "TargetId", "TargetName", "Timestamp", "Properties" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsOutcomingMessageDTO), global::chats.ChsOutcomingMessageDTO.Parser, new[]{ "Type", "Content", "RoomId", "RequestId" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::chats.ChsErrorInfoDTO), global::chats.ChsErrorInfoDTO.Parser, new[]{ "ErrorType", "Code", "Payload" }, null, null, null, null),
        }));
  }
  #endregion

  // The .proto file the messages above implement, described field by field (in the order of MessageTypes).
  private static pbr::FileDescriptorProto BuildFileDescriptorProto() {
    var file = new pbr::FileDescriptorProto {
      Name = "RtuAuthenticationCredentialsDTO.proto",
      Package = "chats",
      Syntax = "proto3",
    };
    file.MessageType.Add(Message("RtuAuthenticationCredentialsDTO",
        MessageField("global_token", 1, ".chats.ChsGlobalTokenDTO", "globalToken"),
        Field("room_id", 2, pbr::FieldDescriptorProto.Types.Type.String, "roomId"),
        Field("name", 3, pbr::FieldDescriptorProto.Types.Type.String, "name"),
        Repeated(MessageField("attributes", 4, ".chats.ChsKeyValueDTO", "attributes"))));
    file.MessageType.Add(Message("ChsGlobalTokenDTO",
        Field("user_id", 1, pbr::FieldDescriptorProto.Types.Type.String, "userId"),
        Field("token", 2, pbr::FieldDescriptorProto.Types.Type.String, "token")));
    file.MessageType.Add(Message("ChsKeyValueDTO",
        Field("key", 1, pbr::FieldDescriptorProto.Types.Type.String, "key"),
        Field("value", 2, pbr::FieldDescriptorProto.Types.Type.String, "value")));
    file.MessageType.Add(Message("ChsContentItemDTO",
        Field("author_id", 1, pbr::FieldDescriptorProto.Types.Type.String, "authorId"),
        Field("author_name", 2, pbr::FieldDescriptorProto.Types.Type.String, "authorName"),
        Field("text", 3, pbr::FieldDescriptorProto.Types.Type.String, "text"),
        Field("target_id", 4, pbr::FieldDescriptorProto.Types.Type.String, "targetId"),
        Field("target_name", 5, pbr::FieldDescriptorProto.Types.Type.String, "targetName"),
        Field("timestamp", 6, pbr::FieldDescriptorProto.Types.Type.Int64, "timestamp"),
        Repeated(MessageField("properties", 7, ".chats.ChsKeyValueDTO", "properties"))));
    file.MessageType.Add(Message("ChsOutcomingMessageDTO",
        EnumField("type", 1, ".chats.ChsOutcomingMessageTypes", "type"),
        Field("content", 2, pbr::FieldDescriptorProto.Types.Type.Bytes, "content"),
        Field("room_id", 3, pbr::FieldDescriptorProto.Types.Type.String, "roomId"),
        Field("request_id", 4, pbr::FieldDescriptorProto.Types.Type.Int32, "requestId")));
    file.MessageType.Add(Message("ChsErrorInfoDTO",
        EnumField("error_type", 1, ".chats.ChsErrorTypes", "errorType"),
        Field("code", 2, pbr::FieldDescriptorProto.Types.Type.Int32, "code"),
        Field("payload", 3, pbr::FieldDescriptorProto.Types.Type.Bytes, "payload")));
    file.EnumType.Add(Enum<global::chats.ChsOutcomingMessageTypes>("ChsOutcomingMessageTypes"));
    file.EnumType.Add(Enum<global::chats.ChsErrorTypes>("ChsErrorTypes"));
    return file;
  }

  private static pbr::DescriptorProto Message(string name, params pbr::FieldDescriptorProto[] fields) {
    var message = new pbr::DescriptorProto { Name = name };
    message.Field.Add(fields);
    return message;
  }

  private static pbr::FieldDescriptorProto Field(string name, int number, pbr::FieldDescriptorProto.Types.Type type, string jsonName) {
    return new pbr::FieldDescriptorProto {
      Name = name,
      Number = number,
      Label = pbr::FieldDescriptorProto.Types.Label.Optional,
      Type = type,
      JsonName = jsonName,
    };
  }

  private static pbr::FieldDescriptorProto MessageField(string name, int number, string typeName, string jsonName) {
    var field = Field(name, number, pbr::FieldDescriptorProto.Types.Type.Message, jsonName);
    field.TypeName = typeName;
    return field;
  }

  private static pbr::FieldDescriptorProto EnumField(string name, int number, string typeName, string jsonName) {
    var field = Field(name, number, pbr::FieldDescriptorProto.Types.Type.Enum, jsonName);
    field.TypeName = typeName;
    return field;
  }

  private static pbr::FieldDescriptorProto Repeated(pbr::FieldDescriptorProto field) {
    field.Label = pbr::FieldDescriptorProto.Types.Label.Repeated;
    return field;
  }

  // the values of a generated enum, under the proto names its OriginalName attributes keep
  private static pbr::EnumDescriptorProto Enum<T>(string name) where T : struct, global::System.Enum {
    var proto = new pbr::EnumDescriptorProto { Name = name };
    foreach (var field in typeof(T).GetFields(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.Static)) {
      var original = (pbr::OriginalNameAttribute)global::System.Attribute.GetCustomAttribute(field, typeof(pbr::OriginalNameAttribute));
      proto.Value.Add(new pbr::EnumValueDescriptorProto {
        Name = original != null ? original.Name : field.Name,
        Number = global::System.Convert.ToInt32(field.GetValue(null)),
      });
    }
    return proto;
  }
}
}
