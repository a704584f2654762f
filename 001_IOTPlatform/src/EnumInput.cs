/*
 * Distinguishes text input from image input with two zero-based values.
 */
namespace IOTPlatform
{
    public enum EnumInput
    {
        input_text,
        input_image
    }
}
