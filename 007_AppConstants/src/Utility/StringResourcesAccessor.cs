namespace Evvanor.VR.Shared.Utility
{
    /// <summary>
    /// Ids of the texts of the dictionary (translated by IDialogService.GetText), grouped as the screens use them.
    /// </summary>
    public static class StringResourcesAccessor
    {
        public static class Labels
        {
            public const string changeUserPassword = nameof(changeUserPassword);
            public const string manageTherapist = nameof(manageTherapist);
        }

        public static class Statements
        {
            public const string firstNameCannotBeEmpty = nameof(firstNameCannotBeEmpty);
            public const string lastNameCannotBeEmpty = nameof(lastNameCannotBeEmpty);
            public const string loginCannotBeEmpty = nameof(loginCannotBeEmpty);
            public const string loginShouldNotContainsAt = nameof(loginShouldNotContainsAt);
            public const string passwordCannotBeEmpty = nameof(passwordCannotBeEmpty);
            public const string passwordWeak = nameof(passwordWeak);
            public const string passwordsDoNotMatch = nameof(passwordsDoNotMatch);
        }
    }
}
