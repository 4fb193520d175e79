/*
 * Holds one watermark's type, text, font, color, image, scale, opacity, angle and position
 * settings for binding, and converts them to and from a JSON string through Template. Each of
 * these setters stores the value, raises PropertyChanged, then raises WaterMarkSettingChanged, so
 * listeners can react after any edit. Reading Template serializes the current values, and writing
 * it parses the JSON and assigns every value back through those setters. Name, BeUsed, Sort,
 * CanUpdate and PageRange are plain properties: they stay out of the JSON and raise no events.
 */
using AViewer.Service.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;

namespace AViewer.Entitys
{
    internal class WaterMarkSetting:INotifyPropertyChanged
    {
        public string Name { get;set; }
        /// <summary>
        /// Cached JSON text that is rewritten on every read of Template, so reading through the
        /// property never returns a stale copy.
        /// </summary>
        private string template;
        public string Template {
            get {
                // The JSON is rebuilt on each get from the current property values instead of
                // being kept in sync on every change.
                Serialize();
                return template;
            }
            set
            {
                template = value;
                // Parsing assigns eleven properties through their setters, so one Template set
                // raises PropertyChanged and WaterMarkSettingChanged eleven times each. A missing
                // key throws NullReferenceException and a bad number or bool throws
                // FormatException, leaving the properties set before the failure already changed.
                Deserialization();
            }
        }
        public bool BeUsed { get; set; }
        public int Sort { get; set; }
        public bool CanUpdate { get; set; }
        private WaterMarkType waterMarkType;

        public WaterMarkType WaterMarkType
        {
            get { return waterMarkType; }
            set
            {
                waterMarkType = value;
                OnPropertyChanged(new PropertyChangedEventArgs("WaterMarkType"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        private string textContent="";

        public string TextContent
        {
            get { return textContent; }
            set
            {
                textContent = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TextContent"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        private string fontName="微软雅黑";

        public string FontName
        {
            get { return fontName; }
            set
            {
                fontName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FontName"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        /// <summary>
        /// Kept as text, so Template writes and reads it as a string such as "36".
        /// </summary>
        private string fontSize="36";

        public string FontSize
        {
            get { return fontSize; }
            set
            {
                fontSize = value;
                OnPropertyChanged(new PropertyChangedEventArgs("FontSize"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        /// <summary>
        /// The default is opaque red. Template stores it as "#FFE60012" through Color.ToString and
        /// parses it back with ColorConverter.
        /// </summary>
        private Color textColor = Color.FromArgb(255, 230, 0, 18);

        public Color TextColor
        {
            get { return textColor; }
            set
            {
                textColor = value;
                OnPropertyChanged(new PropertyChangedEventArgs("TextColor"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        private string imageFileName="";

        public string ImageFileName
        {
            get { return imageFileName; }
            set
            {
                imageFileName = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ImageFileName"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        private int imageScale=100;

        public int ImageScale
        {
            get { return imageScale; }
            set
            {
                imageScale = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ImageScale"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        private int opacity = 50;

        public int Opacity
        {
            get { return opacity; }
            set
            {
                opacity = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Opacity"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        private double angle = -30;

        public double Angle
        {
            get { return angle; }
            set
            {
                angle = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Angle"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        private int positionType = 0;

        public int PositionType
        {
            get { return positionType; }
            set
            {
                positionType = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PositionType"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        /// <summary>
        /// By default only P22 is set. Replacing the whole Position raises both events here, but
        /// changing one flag on it raises only Position's own PropertyChanged, not
        /// WaterMarkSettingChanged.
        /// </summary>
        private Position position = new Position()
        { P11=false,P12=false,P13=false,P21=false,P22=true,P23=false,P31=false,P32=false,P33=false};
        public Position Position
        {
            get { return position; }
            set
            {
                position = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Position"));
                WaterMarkSettingChanged?.Invoke();
            }
        }
        private int[] pageRange = new int[] { -1 };

        /// <summary>
        /// Not part of Template, and its setter raises no event, so a new range reaches neither the
        /// JSON nor the change listeners.
        /// </summary>
        public int[] PageRange
        {
            get { return pageRange; }
            set { pageRange = value; }
        }
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A parameterless signal raised after PropertyChanged on every settings change. Handlers
        /// read the values they need from this object.
        /// </summary>
        public event Action WaterMarkSettingChanged;
        private void Serialize()
        {
            // Writes a fixed set of keys, with Position as a nested object of nine bools.
            // Deserialization reads the same keys by name, so the two methods must change
            // together.
            StringWriter str = new StringWriter();
            JsonTextWriter writer = new JsonTextWriter(str);
            writer.WriteStartObject();
            writer.WritePropertyName("WaterMarkType");
            // Deserialization reads this back with int.Parse and a cast, so the stored text must
            // be the enum's number.
            writer.WriteValue(this.WaterMarkType);
            writer.WritePropertyName("TextContent");
            writer.WriteValue(this.TextContent);
            writer.WritePropertyName("FontName");
            writer.WriteValue(this.FontName);
            writer.WritePropertyName("FontSize");
            writer.WriteValue(this.FontSize);
            writer.WritePropertyName("TextColor");
            writer.WriteValue(this.TextColor.ToString());
            writer.WritePropertyName("ImageFileName");
            writer.WriteValue(this.ImageFileName);
            writer.WritePropertyName("ImageScale");
            writer.WriteValue(this.ImageScale);
            writer.WritePropertyName("Angle");
            writer.WriteValue(this.Angle);
            writer.WritePropertyName("Opacity");
            writer.WriteValue(this.Opacity);
            writer.WritePropertyName("PositionType");
            writer.WriteValue(this.PositionType);
            writer.WritePropertyName("Position");
            writer.WriteStartObject();
            writer.WritePropertyName("P11");
            writer.WriteValue(this.Position.P11);
            writer.WritePropertyName("P12");
            writer.WriteValue(this.Position.P12);
            writer.WritePropertyName("P13");
            writer.WriteValue(this.Position.P13);
            writer.WritePropertyName("P21");
            writer.WriteValue(this.Position.P21);
            writer.WritePropertyName("P22");
            writer.WriteValue(this.Position.P22);
            writer.WritePropertyName("P23");
            writer.WriteValue(this.Position.P23);
            writer.WritePropertyName("P31");
            writer.WriteValue(this.Position.P31);
            writer.WritePropertyName("P32");
            writer.WriteValue(this.Position.P32);
            writer.WritePropertyName("P33");
            writer.WriteValue(this.Position.P33);
            writer.WriteEndObject();
            writer.WriteEndObject();
            writer.Flush();
            str.Close();
            // The text is taken after Flush, so all buffered output is included. A closed
            // StringWriter still returns its StringBuilder.
            this.template = str.GetStringBuilder().ToString();
        }
        private void Deserialization()
        {
            // The string must hold a single JSON object at the top, or the cast fails.
            JObject jObject = (JObject)JToken.ReadFrom(new JsonTextReader(new StringReader(this.template)));
            this.WaterMarkType = (WaterMarkType)(int.Parse(jObject["WaterMarkType"].ToString()));
            this.TextContent = jObject["TextContent"].ToString();
            this.FontName = jObject["FontName"].ToString();
            this.FontSize = jObject["FontSize"].ToString();
            // Accepts any form ColorConverter knows, such as "#FFE60012" or a named color. An
            // unknown form throws.
            this.TextColor =(Color)ColorConverter.ConvertFromString(jObject["TextColor"].ToString());
            this.ImageFileName = jObject["ImageFileName"].ToString();
            this.ImageScale = int.Parse(jObject["ImageScale"].ToString());
            this.Angle = double.Parse(jObject["Angle"].ToString());
            this.Opacity = int.Parse(jObject["Opacity"].ToString());
            this.PositionType = int.Parse(jObject["PositionType"].ToString());
            // A new Position is built and assigned in one step, so listeners see one Position
            // change instead of nine flag changes. Handlers attached to the old instance stay on
            // that old instance.
            this.Position = new Position()
            {
                P11 = bool.Parse(jObject["Position"]["P11"].ToString()),
                P12 = bool.Parse(jObject["Position"]["P12"].ToString()),
                P13 = bool.Parse(jObject["Position"]["P13"].ToString()),
                P21 = bool.Parse(jObject["Position"]["P21"].ToString()),
                P22 = bool.Parse(jObject["Position"]["P22"].ToString()),
                P23 = bool.Parse(jObject["Position"]["P23"].ToString()),
                P31 = bool.Parse(jObject["Position"]["P31"].ToString()),
                P32 = bool.Parse(jObject["Position"]["P32"].ToString()),
                P33 = bool.Parse(jObject["Position"]["P33"].ToString()),
            };
        }

    }

}
