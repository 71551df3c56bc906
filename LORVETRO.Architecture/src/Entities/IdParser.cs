/*
 * Converts id values to strings and back so ids of several types can travel as text.
 * Self-converting ids, long, decimal, int, double, string and DateTime are handled directly, and
 * anything else goes through Serialiser. FromString must be given the same type that ToString saw,
 * or the text is read the wrong way.
 */
using LORVETRO.Architecture.Utils.ExtensionMethods;
using LORVETRO.Architecture.Utils.Serialisation;

namespace LORVETRO.Architecture.Entities
{
    public class IdParser
    {
        public static string ToString<T>(T id)
        {
            return ToString((object)id);
        }

        public static string ToString(object id)
        {
            // A null id throws here, because GetType is called before any check.
            var idType = id.GetType();

            // Self-converting ids are checked first and use their own format.
            if (id is IIdParsable)
            {
                return ((IIdParsable)id).ToIdString();
            }
            if(idType.Is<long>() || idType.Is<decimal>() || idType.Is<int>() || idType.Is<double>() || idType.Is<string>())
            {
                return id.ToString();
            }
            // A date is written as its tick count, e.g. one tick past the minimum gives "1";
            // FromString rebuilds it from ticks, so the Kind is not kept.
            if(idType.Is<System.DateTime>())
            {
                var dateTime = (System.DateTime) id;
                return dateTime.Ticks.ToString();
            }
            // Just try its serialised content
            return Serialiser.Serialise(id);
        }

        public static object FromString(System.Type idType, string id)
        {
            // The id type needs a parameterless constructor, because Activator.CreateInstance
            // builds an empty instance that then fills itself from the string.
            if (typeof(IIdParsable).IsAssignableFrom(idType))
            {
                var rid = (IIdParsable)System.Activator.CreateInstance(idType);
                rid.FromIdString(id);
                return rid;
            }
            // The Parse calls throw on malformed text and on out-of-range values.
            if (idType.Is<long>())
                return long.Parse(id);
            if (idType.Is<decimal>())
                return decimal.Parse(id);
            if (idType.Is<int>())
                return int.Parse(id);
            if (idType.Is<double>())
                return double.Parse(id);
            if (idType.Is<System.DateTime>())
                return new System.DateTime(long.Parse(id));
            if (idType.Is<string>())
                return id;

            // Just try it from its serialised content.
            return Serialiser.Deserialise(id);
        }

        public static T FromString<T>(string id)
        {
            return (T)FromString(typeof(T), id);
        }
    }
}
