/*
 * Fails a job card view model whose picked status is marked completed while its resolution is
 * empty; every other case passes.
 */
using TorsaTo.Services;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace TorsaTo.ViewModels
{
    public class JobCardValidation : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            bool isValid = false;
            JobCardDetailViewModel jobCardViewModel = value as JobCardDetailViewModel;
            if (string.IsNullOrEmpty(jobCardViewModel.Resolution) && jobCardViewModel.StatusDescription != null && jobCardViewModel.StatusDescription != string.Empty)
            {
                // The status is matched by its text; a text not in the list gives null, which
                // counts as not completed and so passes.
                bool? IsComplete = LocalRepository.StatusList.Where(s => s.StatusDescription == jobCardViewModel.StatusDescription).Select(s => s.IsCompleted).FirstOrDefault();
                if (IsComplete == true)
                    isValid = false;
                else
                {
                    isValid = true;
                }
            }
            else
                isValid = true;

            return isValid;
        }
    }
}
