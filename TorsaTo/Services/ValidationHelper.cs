using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace TorsaTo.Services
{
    /// <summary>
    /// Runs a view model's DataAnnotations rules, an empty Guid under [Required] counting as missing,
    /// and shows each message in the page's label named {ViewModelType}_{Property}Error; a rule on
    /// the whole view model goes to the page's header.
    /// </summary>
    public static class ValidationHelper
    {
        public static bool IsFormValid(object viewModel, Page page)
        {
            var results = new List<ValidationResult>();
            var isValid = Validator.TryValidateObject(viewModel, new ValidationContext(viewModel), results, true);
            var typeName = viewModel.GetType().Name;

            foreach (var property in viewModel.GetType().GetRuntimeProperties())
            {
                // The standard rule counts Guid.Empty as filled in; under [Required] it is missing.
                var required = property.GetCustomAttribute<RequiredAttribute>();
                if (required != null && property.GetValue(viewModel) is System.Guid guid && guid == System.Guid.Empty)
                {
                    results.Add(new ValidationResult(required.FormatErrorMessage(property.Name), new[] { property.Name }));
                    isValid = false;
                }

                var label = page.FindByName<Label>(typeName + "_" + property.Name + "Error");
                if (label == null)
                {
                    continue;
                }

                var messages = results.Where(r => r.MemberNames.Contains(property.Name)).Select(r => r.ErrorMessage);
                label.Text = string.Join("\n", messages);
                label.IsVisible = messages.Any();
            }

            var header = string.Join("\n", results.Where(r => !r.MemberNames.Any()).Select(r => r.ErrorMessage));
            ShowValidationHeader(page, header);
            return isValid;
        }

        /// <summary>
        /// Shows the message in the page's label named ValidationHeader, or hides it when empty.
        /// </summary>
        public static void ShowValidationHeader(Page page, string message)
        {
            var header = page.FindByName<Label>("ValidationHeader");
            if (header != null)
            {
                header.Text = message;
                header.IsVisible = !string.IsNullOrEmpty(message);
            }
        }
    }
}
