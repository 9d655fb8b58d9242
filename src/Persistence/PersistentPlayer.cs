namespace Persistence {
    public class PersistentPlayer : PersistentObject {
        private void Start() {
            // Move into 3rd sibling place for correct Transform initialization order.
            transform.SetSiblingIndex(2);
        }
    }
}
