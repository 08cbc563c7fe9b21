namespace AspectRatio
{
    // In the order of the dropdown.
    public enum AspectRatio
    {
        Ratio16x9,
        Ratio9x16,
        Ratio1x1,
        Ratio4x3,
        Ratio21x9
    }
}
