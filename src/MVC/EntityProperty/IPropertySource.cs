using System;

namespace MVC.EntityProperty
{
    /// <summary>
    /// Drives the properties panel for one kind of entity.
    /// </summary>
    public interface IPropertySource
    {
        event Action<IEntityContext> OnChanged;
        int EventId { get; set; }
        void SetEntityContext(IEntityContext context);
        void OnNameChanged();
    }
}
