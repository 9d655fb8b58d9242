using LiteDB;

namespace Persistence {
    // A component whose state PersistentObject saves and restores with its object.
    public interface IPersistableComponent {
        void InitWithoutPersistableData();
        void ToPersistableData(ref BsonDocument data);
        void InitFromPersistableData(in BsonDocument data);
    }
}
