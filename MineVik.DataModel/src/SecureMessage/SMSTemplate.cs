/*
 * SMS text template with a description, greeting and body.
 */
using System;

namespace MineVik.DataModel.SecureMessage
{
    public class SMSTemplate
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        public string Greeting { get; set; }
        public string Body { get; set; }
    }
}
