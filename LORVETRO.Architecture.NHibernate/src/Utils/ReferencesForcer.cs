/*
 * Declares an internal class whose only method has an empty body.
 */
namespace LORVETRO.Architecture.NHibernate.Utils
{
internal class ReferencesForcer
{
    public void Foo() { }
}
}
