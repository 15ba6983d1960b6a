/*
 * Validation attribute that accepts a value only if its text passes NumeroNif.CompruebaNif.
 */
using System.ComponentModel.DataAnnotations;

using Client.Helpers;

namespace Client.Validators
{
    public class DNIValidator : ValidationAttribute
    {

        public override bool IsValid(object value)
        {
            // A null value fails validation; any other value is checked through its ToString text.
            return value != null && NumeroNif.CompruebaNif(value.ToString()).EsCorrecto;
        }

    }
}
