/*
 * Exception for a failed designer load, carrying only a message.
 */
namespace Dorlalix.P5.Forms.Core.Loader
{
    using System;
    public class DesignerLoadException:Exception
    {
        public DesignerLoadException(string message)
            :base(message)
        {

        }

    }
}
