/*
 * Lets an id type convert itself to and from a string.
 */
namespace LORVETRO.Architecture.Entities
{
    public interface IIdParsable
    {
        string ToIdString();

        void FromIdString(string serialisedId);
    }
}
