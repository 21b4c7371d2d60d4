/*
 * At construction, this designer option service copies default values from a new
 * ForeNetDesignerOptions into the Windows Forms designer options, looking up each option property
 * by name. When snap lines are on, showing and snapping to the grid are both forced off; otherwise
 * they take the default values too.
 */
using System.Windows.Forms.Design;
using Dorlalix.P5.Forms.Core.Host;

namespace Dorlalix.P5.Forms.Core.Services
{
    /// <summary>
    /// сервис опций дизайнера
    /// </summary>
    public class ForeNetDesignerOptionService : WindowsFormsDesignerOptionService
    {
        /// <summary>
        /// конструктор
        /// </summary>
        public ForeNetDesignerOptionService() : base()
        {
            // Runs once from the constructor, so the defaults are in place before the service is
            // first used.
            ApplyForeNetSettings();
        }

        /// <summary>
        /// Запоминает опции установленные по-умолчанию
        /// </summary>
        private void ApplyForeNetSettings()
        {
            //получаем значения опций по-умолчанию
            ForeNetDesignerOptions options = new ForeNetDesignerOptions();

            //импортируем опции
            Options.Properties.Find("GridSize", true).SetValue
                (this, options.GridSize);
            // Find ignores case here, and each of these names must exist among the option
            // properties for SetValue to be reached.
            Options.Properties.Find("EnableInSituEditing", true).SetValue
                (this, options.EnableInSituEditing);
            Options.Properties.Find
                ("ObjectBoundSmartTagAutoShow", true).SetValue
                (this, options.ObjectBoundSmartTagAutoShow);
            Options.Properties.Find
                ("UseOptimizedCodeGeneration", true).SetValue
                (this, options.UseOptimizedCodeGeneration);
            Options.Properties.Find("UseSmartTags", true).SetValue
                (this, options.UseSmartTags);
            Options.Properties.Find("UseSnapLines", true).SetValue
                (this, options.UseSnapLines);

            // Snap lines override the grid settings: with UseSnapLines true, ShowGrid and
            // SnapToGrid are set to false even when options.ShowGrid is true.
            if (options.UseSnapLines)
            {
                Options.Properties.Find("ShowGrid", true).SetValue
                    (this, false);
                Options.Properties.Find("SnapToGrid", true).SetValue
                    (this, false);
            }
            else
            {
                Options.Properties.Find("ShowGrid", true).SetValue
                    (this, options.ShowGrid);
                Options.Properties.Find("SnapToGrid", true).SetValue
                    (this, options.SnapToGrid);
            }
        }
    }
}
