/*
 * Holds one rectangle as a start corner (TemplateX, TemplateY) and a far corner (BackgroundX,
 * BackgroundY), plus a text payload and two flags. The constructor that takes a
 * SerializationContainer scales its integer position and size by 0.4 into these float corners.
 * SerializationContainer's own constructor divides by 0.4 to undo that scaling.
 */
using System;

namespace GarvaNex.EvriTro.Models
{
    public class Container : ICloneable
    {
        public float TemplateX { get; set; }

        public float TemplateY { get; set; }

        public float BackgroundX { get; set; }

        public float BackgroundY { get; set; }

        public string Parameters { get; set; }

        /// <summary>
        /// Проверяет отрисовывался ли контейнер.
        /// </summary>
        public bool Painted { get; set; }

        /// <summary>
        /// Проверяет активен ли контейнер.
        /// </summary>
        public bool Enabled { get; set; }

        public Container()
        {
            Painted = false;
            Enabled = false;
            Parameters = string.Empty;
        }

        public Container(SerializationContainer container)
        {
            // Example: X 100, Y 50, Width 200 and Height 100 give TemplateX 40, TemplateY 20,
            // BackgroundX 120 and BackgroundY 60. The far corner is the start corner plus the
            // scaled size.
            TemplateX = (float)(container.X * 0.4);
            TemplateY = (float)(container.Y * 0.4);
            BackgroundX = (float)(TemplateX + (container.Width) * 0.4);
            BackgroundY = (float)(TemplateY + (container.Height) * 0.4);
            Parameters = container.Content;
            Painted = true;
            Enabled = false;
        }

        public object Clone()
        {
            // Copies all seven properties into a new instance, so every default set by the
            // parameterless constructor is overwritten.
            return new Container
            {
                Parameters = this.Parameters,
                TemplateX = TemplateX,
                TemplateY = TemplateY,
                BackgroundX = BackgroundX,
                BackgroundY = BackgroundY,
                Enabled = Enabled,
                Painted = Painted
            };

        }
    }
}
