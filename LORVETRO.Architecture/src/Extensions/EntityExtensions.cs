/*
 * Adds a WinForms data-binding helper that ties a control property to an entity property, both
 * picked by lambda expressions instead of strings. Both names come from
 * Reflection.GetCombinedProperty, any binding already on that control property is dropped, and the
 * new Binding is returned for further setup.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Forms;
using LORVETRO.Architecture.Entities;
using LORVETRO.Architecture.Utils.Reflection;

namespace LORVETRO.Architecture.Extensions
{
    public static class EntityExtensions
    {
        public static Binding DataBind<TControl, TEntity, TId>
            (this TEntity entity,
             TControl control,
             Expression<Func<TControl, object>> controlProperty,
             Expression<Func<TEntity, object>> entityProperty) 
            where TControl : IBindableComponent
            where TEntity : IGenericEntity<TId>
        {
            // Find the chosen property names
            string controlPropertyName = Reflection.GetCombinedProperty(controlProperty);
            string entityPropertyName = Reflection.GetCombinedProperty(entityProperty);

            // Remove the existing binding, if it exists
            var currentPropertyBinding = control.DataBindings[controlPropertyName];
            // A control property can hold only one binding; removing the old one first lets the
            // method be called again to rebind, where adding a second would throw.
            if (currentPropertyBinding != null)
                control.DataBindings.Remove(currentPropertyBinding);

            // Add a binding between the control's property and the properties
            return control.DataBindings.Add(controlPropertyName, entity, entityPropertyName);
        }

        public static Binding DataBind<TControl, TEntity>
            (this TEntity entity,
             TControl control,
             Expression<Func<TControl, object>> controlProperty,
             Expression<Func<TEntity, object>> entityProperty)
            where TControl : IBindableComponent
            where TEntity : IEntity
        {
            // The id type can't be inferred from TEntity, so this overload supplies long for
            // entities implementing IEntity.
            return DataBind<TControl, TEntity, long>(entity, control, controlProperty, entityProperty);
        }
    }
}
