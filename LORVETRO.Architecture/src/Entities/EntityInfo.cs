/*
 * Pairs an entity type with one of its members, and can turn that member into a getter delegate
 * that reads the value by name through reflection.
 */
using System;
using System.Reflection;

namespace LORVETRO.Architecture.Entities
{
    public struct EntityInfo<TId, T> 
        where T : IGenericEntity<TId>
    {
        readonly Type entityType;
        readonly MemberInfo entityMember;

        public EntityInfo(Type entityType, MemberInfo entityMember)
        {
            this.entityType = entityType;
            this.entityMember = entityMember;
        }

        public Type EntityType
        {
            get { return entityType; }
        }

        public MemberInfo EntityMember
        {
            get { return entityMember; }
        }

        public Func<T, object> LambdaExpression
        {
            get
            {
                // Only the member name is captured, so each delegate call looks the property up
                // again on that object's runtime type.
                string memberName = entityMember.Name;
                return t => t.GetType().InvokeMember(memberName, BindingFlags.GetProperty, null, t, null);
            }
        }

        public override string ToString()
        {
            return entityType.Name + "." + entityMember.Name;
        }
    }
}
