using System;
using System.ComponentModel.Design;

namespace Dorlalix.P5.Forms.Core.Host
{
    /// <summary>
    /// поверхность дизайнера
    /// </summary>
    public class ForeNetDesignSurface : DesignSurface
    {
        /// <summary>
        /// конструктор
        /// </summary>
        public ForeNetDesignSurface() : base() { }

        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="parentProvider">сервис контейнер</param>
        public ForeNetDesignSurface(IServiceProvider parentProvider) :
            base(parentProvider) { }

        /// <summary>
        /// Добавляет сервис
        /// </summary>
        /// <param name="type">тип</param>
        /// <param name="serviceInstance">экземпляр сервиса</param>
        public void AddService(Type type, object serviceInstance)
        {
            // Services added here are visible to every designer on this surface through its
            // service container.
            ServiceContainer.AddService(type, serviceInstance);
        }
    }
}
