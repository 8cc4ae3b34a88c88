// Stand-in for the UiEffect vertex effect GradientAlpha: it holds its four alphas; drawing them is the
// renderer's part.
namespace UiEffect
{
    public class GradientAlpha : UnityEngine.MonoBehaviour
    {
        public float alphaTop = 1f, alphaBottom = 1f, alphaLeft = 1f, alphaRight = 1f;
    }
}
