namespace ElleTro.Constant
{
    public class Constants
    {
        public class Enums
        {
            /// <summary>The material classes that S3D knows; MaterialUtil.GetMaterialClass writes them in lower case.</summary>
            public enum MaterialClass
            {
                Concrete,
                Wood,
                Steel,
                Other
            }
        }
    }
}
