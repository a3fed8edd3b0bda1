namespace Facebook.Unity
{
    /// <summary>
    /// App event parameter name.
    /// </summary>
    public static class AppEventParameterName
    {
        /// <summary>
        /// The ID of the content that the user has engaged with.
        /// </summary>
        public const string ContentID = "fb_content_id";

        /// <summary>
        /// The type of the content that the user has engaged with.
        /// , e.g. ”movie”, ”song”, ”product”, etc.
        /// </summary>
        public const string ContentType = "fb_content_type";

        /// <summary>
        /// The currency value in ISO 4217 format.
        /// </summary>
        public const string Currency = "fb_currency";

        /// <summary>
        /// The additional description of the event.
        /// </summary>
        public const string Description = "fb_description";

        /// <summary>
        /// The level attained in a game.
        /// </summary>
        public const string Level = "fb_level";

        /// <summary>
        /// The max rating value in arbitrary floating point units.
        /// </summary>
        public const string MaxRatingValue = "fb_max_rating_value";

        /// <summary>
        /// The number of items that play a role in an event.
        /// </summary>
        public const string NumItems = "fb_num_items";

        /// <summary>
        /// Whether or not payment information is available.
        /// Integer value of 1 represents true, 0 represents false.
        /// </summary>
        public const string PaymentInfoAvailable = "fb_payment_info_available";

        /// <summary>
        /// The registration method used for authentication.
        /// E.g. ”fb”, ”email”, ”Twitter”, etc.
        /// </summary>
        public const string RegistrationMethod = "fb_registration_method";

        /// <summary>
        /// The search queried by a user wanting to find something in
        /// the app, e.g., ”blue shoes”.
        /// </summary>
        public const string SearchString = "fb_search_string";

        /// <summary>
        /// Whether or not an app install succeeded.
        /// Integer value of 1 represents true, 0 represents false.
        /// </summary>
        public const string Success = "fb_success";
    }
}
