namespace C1.Silverlight.Extended
{
    /// <summary>
    /// Represents all the possible paired faces of the testing cube. 
    /// </summary>
    public enum CubeFace
    {
        /// <summary>
        /// Front is zero, the default for an unset value.
        /// </summary>
        Front,
        Back,
        Left,
        Right,
        Top,
        Bottom
    }
}
