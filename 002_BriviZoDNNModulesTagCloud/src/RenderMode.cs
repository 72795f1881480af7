/*
 * Declares an enum of three rendering options: Flash, BasicHTML and HTML5.
 */
namespace BriviZo.DNN.Modules.TagCloud
{
    public enum RenderMode
    {
        Flash,
        BasicHTML,
        HTML5
    }

}
