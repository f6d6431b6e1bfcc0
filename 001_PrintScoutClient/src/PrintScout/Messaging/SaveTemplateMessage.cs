/*
 * Server message naming one template by IdTemplate. ToString gives, for example, "SaveTemplate
 * 12".
 */
using System;

namespace PrintScout.Messaging
{
    [Serializable]
    public class SaveTemplateMessage : ServerMessage
    {
        public SaveTemplateMessage() : base() { }

        public int IdTemplate { get; set; }

        public override string ToString()
        {
            return "SaveTemplate " + IdTemplate.ToString();
        }
    }
}
