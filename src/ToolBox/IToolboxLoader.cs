using System.Collections.Generic;

namespace Dorlalix.P5.Forms.Core.ToolBox
{
    /// <summary>
    /// загрузчик панели инструментов
    /// </summary>
    public interface IToolboxLoader
    {
        /// <summary>
        /// загружает категории
        /// </summary>
        IList<ToolboxCategory> LoadToolboxCategories();

        /// <summary>
        /// сохраняет
        /// </summary>
        void SaveToolboxCategories();
    }
}
