/*
 * Reply entry that pairs one action kind with an integer point count.
 */
namespace Jaltedex.Communication
{
    public class RequiredAction
    {
        public ClientActionType Action { get; set; }
        public int Points { get; set; }
    }
}
