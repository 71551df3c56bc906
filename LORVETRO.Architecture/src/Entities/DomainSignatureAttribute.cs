/*
 * Marker attribute whose tagged properties form an entity's equality signature.
 */
using System;

namespace LORVETRO.Architecture.Entities
{
    [Serializable]
    public class DomainSignatureAttribute : Attribute { }
}
