namespace ShareUILibrary.Model
{
    /// <summary>
    /// One option of a time combo box. Views bind SelectedValuePath to TimeConfig and show Name,
    /// which is the number itself when no text is given.
    /// </summary>
    public class ConfigTimeItem
    {
        public ConfigTimeItem(int time)
            : this(time.ToString(), time)
        {
        }

        public ConfigTimeItem(string name, int time)
        {
            Name = name;
            TimeConfig = time;
        }

        public string Name { get; set; }

        public int TimeConfig { get; set; }

        /// <summary>
        /// Combo boxes without a DisplayMemberPath show this text.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
