/*
 * Contract for objects supplying serializable content and deciding which members get serialized.
 */
using BRITELIX.Utilities.Serialization;
using System.Reflection;

namespace BRITELIX.Utilities.Serialization
{
    public interface ISerializableContent
    {
        object GetSerializableContent();

        bool ShouldMemberOfContentBeSerialized(MemberInfo member);
    }
}
