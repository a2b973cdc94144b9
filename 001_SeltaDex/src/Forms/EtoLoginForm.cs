/*
 * Declares an empty form class whose parameterless constructor does nothing.
 */
namespace SeltaDex.Forms
{
    public class EtoLoginForm
    {
        public EtoLoginForm()
        {

        }

    }
}
