/*
 * Statistics records that render themselves as one text line. ToString writes the type, lets the
 * subclass append its values, then adds the urgent marker. KeyValueData collects any number of
 * pairs, MetaData carries one pair under the type "meta", and ClearLevelData names a cleared
 * level.
 */
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Records for the statistics service; an urgent one is marked for sending at once.
/// </summary>
public class Stats
{
    public abstract class Data
    {
        private readonly string type;
        private readonly bool urgent;

        protected Data(string type, bool urgent)
        {
            this.type = type;
            this.urgent = urgent;
        }

        public override string ToString()
        {
            // Example: a KeyValueData("buy", true) with AddValue("item", "staff") renders as "buy
            // item=staff (urgent)".
            StringBuilder builder = new StringBuilder(this.type);
            this.AppendValues(builder);
            return this.urgent ? builder.Append(" (urgent)").ToString() : builder.ToString();
        }

        protected abstract void AppendValues(StringBuilder builder);
    }

    public class KeyValueData : Data
    {
        /// <summary>
        /// A list, not a dictionary, so pairs keep the order they were added in and a repeated key
        /// appears twice.
        /// </summary>
        private readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();

        public KeyValueData(string key, bool urgent) : base(key, urgent)
        {
        }

        public void AddValue(string key, string value)
        {
            this.values.Add(new KeyValuePair<string, string>(key, value));
        }

        protected override void AppendValues(StringBuilder builder)
        {
            foreach (KeyValuePair<string, string> pair in this.values)
            {
                // Each pair is preceded by a space; an empty list leaves only the type.
                builder.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
            }
        }
    }

    public class MetaData : Data
    {
        private readonly string key;
        private readonly string value;

        public MetaData(string key, string value, bool urgent) : base("meta", urgent)
        {
            this.key = key;
            this.value = value;
        }

        protected override void AppendValues(StringBuilder builder)
        {
            builder.Append(' ').Append(this.key).Append('=').Append(this.value);
        }
    }

    public class ClearLevelData : Data
    {
        private readonly string levelName;

        public ClearLevelData(string levelName, bool urgent) : base("clear_level", urgent)
        {
            this.levelName = levelName;
        }

        protected override void AppendValues(StringBuilder builder)
        {
            // Renders as "clear_level level=" followed by the name, plus the urgent marker when
            // set.
            builder.Append(" level=").Append(this.levelName);
        }
    }
}
