namespace TALDAVIA
{
    public class Entity<T>
    {
        public T EID { get; set; }
        public Entity()
            : this(default(T))
        { }
        public Entity(T aEID)
        {
            this.EID = aEID;
        }
        /// <summary>
        /// Keeps only characters that are neither control characters nor symbols; null or empty
        /// input is returned unchanged. Example: "a\tb+c" becomes "abc".
        /// </summary>
        internal static string SanitizeText(string text)
         {
            if (!string.IsNullOrEmpty(text))
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(text.Length);
                foreach (char c in text)
                {
                    if (!char.IsControl(c) && !char.IsSymbol(c))
                    {
                        stringBuilder.Append(c);
                    }
                }
                text = stringBuilder.ToString();
            }
            return text;
        }
    }

}
