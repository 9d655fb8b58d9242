/*
 * Saves and loads a snapshot of the player and all persistent objects in a LiteDB file. Each
 * object becomes an ObjectInfo holding its Id, name, asset GUID, world pose, hierarchy path and
 * per-component BsonDocuments. Position and Rotation carry the pose as plain floats, with implicit
 * conversions to and from Unity's Vector3 and Quaternion. SaveObjects replaces both collections
 * wholesale, and GetState reads them back, returning null while no objects collection exists. The
 * LiteDatabase stays open until Dispose is called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using LiteDB;

using Interaction;

using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

// LiteDB bson attribute gets ambiguous with UnityEngine (although it is [AttributeUsage(AttributeTargets.Constructor, Inherited = false)]).
using BsonCtorAttribute = LiteDB.BsonCtorAttribute;

namespace Persistence
{
  /// <summary> Contains the state of all interactable objects. </summary>
  public struct WorldState : IDisposable
  {
    #region Types

    public struct ObjectInfo
    {
      #region Properties

      public ObjectId Id { get; }
      public string Name { get; }
      public string AssetGuid { get; }
      public Position Position { get; }
      public Rotation Rotation { get; }
      public BsonDocument[] ComponentData { get; }
      public string Path { get; }

      #endregion

      #region Constructors

      /// <summary>
      /// LiteDB uses this when reading documents back, matching parameters to stored fields by
      /// name.
      /// </summary>
      [BsonCtor]
      public ObjectInfo(ObjectId id, string name, string assetGuid, Position position, Rotation rotation, BsonDocument[] componentData, string path)
      {
        Id = id;
        Name = name;
        AssetGuid = assetGuid;
        Position = position;
        Rotation = rotation;
        ComponentData = componentData;
        Path = path;
      }

      /// <summary>
      /// Snapshots a live object: its world position and rotation, the component data gathered by
      /// CollectComponentData, and its full hierarchy path.
      /// </summary>
      public ObjectInfo(PersistentObject p)
      {
        var transform = p.transform;
        Id = p.Id;
        Name = p.gameObject.name;
        AssetGuid = p.AssetGuid;
        Position = transform.position;
        Rotation = transform.rotation;
        ComponentData = p.CollectComponentData();
        Path = GetPath(p.transform);
      }

      public ObjectInfo(ObjectInfo other)
      {
        Id = other.Id;
        Name = other.Name;
        AssetGuid = other.AssetGuid;
        Position = other.Position;
        Rotation = other.Rotation;
        // The ComponentData array is shared with the source, not duplicated.
        ComponentData = other.ComponentData;
        Path = other.Path;
      }

      #endregion
    }

    /// <remarks> Because struct constructed via implicit operator cannot be [BsonCtor] annotated. </remarks>
    public struct Position
    {
      #region Properties

      public float X { get; }
      public float Y { get; }
      public float Z { get; }

      #endregion

      #region Constructors

      [BsonCtor]
      public Position(float x, float y, float z)
      {
        X = x;
        Y = y;
        Z = z;
      }

      #endregion

      #region Implicit operation

      public static implicit operator Position(Vector3 v) => new Position(v.x, v.y, v.z);
      public static implicit operator Vector3(Position p) => new Vector3(p.X, p.Y, p.Z);

      #endregion

      #region Methods

      /// <summary>
      /// Two decimals per axis, for example (1.00 | 2.50 | -3.00).
      /// </summary>
      public override string ToString() => $"({X:0.00} | {Y:0.00} | {Z:0.00})";

      #endregion
    }

    public struct Rotation
    {
      #region Properties

      public float X { get; }
      public float Y { get; }
      public float Z { get; }
      public float W { get; }

      #endregion

      #region Constructors

      [BsonCtor]
      public Rotation(float x, float y, float z, float w)
      {
        X = x;
        Y = y;
        Z = z;
        W = w;
      }

      #endregion

      #region Implicit operation

      /// <summary>
      /// Components are copied as stored, without normalizing.
      /// </summary>
      public static implicit operator Rotation(Quaternion q) => new Rotation(q.x, q.y, q.z, q.w);
      public static implicit operator Quaternion(Rotation r) => new Quaternion(r.X, r.Y, r.Z, r.W);

      #endregion
    }

    #endregion

    #region Constants

    /// <summary>
    /// Players and objects live in separate collections, and the players one holds a single
    /// document per save.
    /// </summary>
    const string collectionPlayers = "players";
    const string collectionObjects = "objects";

    #endregion

    #region Fields

    LiteDatabase db;

    #endregion

    #region Constructors

    /// <remarks> Errors, if there is another WorldState instance on the given path. </remarks>
    public WorldState(string path)
    {
      db = new LiteDatabase(path);
    }

    #endregion

    #region Methods

    public void SaveObjects(PersistentPlayer player, IEnumerable<PersistentObject> objects)
    {
      var playerCollection = db.GetCollection<ObjectInfo>(collectionPlayers);
      var objectCollection = db.GetCollection<ObjectInfo>(collectionObjects);
      // Deleting before inserting means each save replaces the previous one entirely rather than
      // merging.
      playerCollection.DeleteAll();
      playerCollection.Insert(new ObjectInfo(player));
      objectCollection.DeleteAll();
      objectCollection.Insert(objects.Select(o => new ObjectInfo(o)));
    }

    /// <summary>
    /// Requires both collections, whereas GetState only checks the objects collection and asserts
    /// the players one.
    /// </summary>
    public bool HasData() => db.CollectionExists(collectionPlayers) && db.CollectionExists(collectionObjects);

    public (ObjectInfo player, IEnumerable<ObjectInfo> objects)? GetState()
    {
      if (!db.CollectionExists(collectionObjects)) return null;
      Debug.Assert(db.CollectionExists(collectionPlayers));
      // Takes the first player document; both results are materialized here, so callers do not
      // read the database lazily.
      return (db.GetCollection<ObjectInfo>(collectionPlayers).FindAll().First(), db.GetCollection<ObjectInfo>(collectionObjects).FindAll().ToList());
    }

    public void Dispose() => db.Dispose();

    static string GetPath(Transform t)
    {
      var path = t.name;
      // Walks up to the root, prefixing each parent: Cup under Table under World yields
      // World/Table/Cup.
      for (t = t.parent; t; t = t.parent) path = $"{t.name}/{path}";
      return path;
    }

    #endregion
  }
}
