namespace Dorlalix.P5.Forms.Core.ToolBox
{
    /// <summary>
    /// категория панели инструментов; заполняется IDE через IToolboxLoader
    /// </summary>
    public class ToolboxCategory
    {
    }
}
