// Stand-in for the package EzPasswordValidator, which no registry serves: the four password checks
// that the app asks for, each done for real, and the list of those that failed.
using System;
using System.Collections.Generic;
using System.Linq;
using EzPasswordValidator.Checks;

namespace EzPasswordValidator.Checks
{
    [Flags]
    public enum CheckTypes
    {
        None = 0,
        Length = 1,
        Numbers = 2,
        Symbols = 4,
        CaseUpperLower = 8
    }
}

namespace EzPasswordValidator.Validators
{
    public class PasswordValidator
    {
        private readonly CheckTypes checkTypes;
        private int minLength = 8;
        private int maxLength = 128;

        public PasswordValidator(CheckTypes checkTypes)
        {
            this.checkTypes = checkTypes;
        }

        public List<CheckTypes> FailedChecks { get; } = new List<CheckTypes>();

        public void SetLengthBounds(int minLength, int maxLength)
        {
            this.minLength = minLength;
            this.maxLength = maxLength;
        }

        public bool Validate(string password)
        {
            password = password ?? "";
            FailedChecks.Clear();
            Check(CheckTypes.Length, password.Length >= minLength && password.Length <= maxLength);
            Check(CheckTypes.Numbers, password.Any(char.IsDigit));
            Check(CheckTypes.Symbols, password.Any(c => !char.IsLetterOrDigit(c)));
            Check(CheckTypes.CaseUpperLower, password.Any(char.IsUpper) && password.Any(char.IsLower));
            return FailedChecks.Count == 0;
        }

        private void Check(CheckTypes check, bool passed)
        {
            if (checkTypes.HasFlag(check) && !passed)
            {
                FailedChecks.Add(check);
            }
        }
    }
}
