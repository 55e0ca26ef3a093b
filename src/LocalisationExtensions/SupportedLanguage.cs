namespace LocalisationExtensions {
    /// <summary>
    /// The languages the app has texts for; LocalisationExt maps each to its ISO code and name.
    /// </summary>
    public enum SupportedLanguage
    {
        English,
        French,
        German,
        Spanish
    }
}
