/*
 * Example entity: Name is its domain signature, Moons an ordinary value.
 */
using System;
using LORVETRO.Architecture.Entities;

namespace Example
{
    [Serializable]
    public class Planet : Entity
    {
        [DomainSignature]
        public virtual string Name { get; set; }

        public virtual int Moons { get; set; }
    }
}
