/*
 * Loads GeaObjectProperty rows with their GeaObjectPropertyWord rows, and answers sequence and
 * duplicate-value questions for one object under one semantic word. Both loading methods use the
 * same pattern. A LEFT JOIN query puts the word columns after the GEAObjectID alias, and a Dapper
 * multi-mapping callback folds repeated property rows into one instance through a dictionary keyed
 * by Id and local to each call. Each query leaves out rows, on every table it tests, whose Status
 * text matches the same NOT LIKE pattern.
 */
using System.Text;
using TestSyncLibrary.DapperExtensions.Interfaces;
using System.Collections.Generic;
using Dapper;
using System.Linq;
using TestSyncLibrary.Repository.Models;

namespace TestSyncLibrary.Repository;

public class GeaObjectPropertyRepository : AbstractRepository<GeaObjectProperty, int>
{
    /// <summary>
    /// Holds the same database as the base class, cast to IDatabase so its Connection can run
    /// Dapper multi-mapping directly. The constructor's db must implement IDatabase, because the as
    /// cast leaves this field null otherwise.
    /// </summary>
    private readonly IDatabase dbCon;
    public GeaObjectPropertyRepository(IGenericDatabase db) : base(db)
    {
        dbCon = db as IDatabase;
    }

    public GeaObjectProperty GetGeaObjectPropertyById(int id)
    {
        StringBuilder SQL = new StringBuilder();
        // GP.Id AS GEAObjectID repeats the id under a marker column. splitOn uses it to find where
        // the property columns end, and every column after it maps to GeaObjectPropertyWord.
        SQL.Append(" SELECT GP.*, GP.Id AS GEAObjectID, GPW.*  ");
        SQL.Append("  FROM GeaObjectProperty GP ");
        SQL.Append("  LEFT JOIN GeaObjectPropertyWord GPW ON GP.Id = GPW.GeaObjectPropertyId  AND GPW.Status NOT LIKE '%\":4,%' ");
        SQL.Append(" WHERE GP.Status NOT LIKE '%\":4,%' ");
        SQL.Append("  AND GP.Id = " + id);

        // Maps each property Id to the first instance seen. A later row for the same property adds
        // its word to that instance, so a property with three words becomes one object with three
        // Words.
        Dictionary<int, GeaObjectProperty> propertys = new Dictionary<int, GeaObjectProperty>();
        // Dapper still yields one result per row, and every result for a property is the shared
        // instance from the dictionary.
        var List = dbCon.Connection.Query<GeaObjectProperty, GeaObjectPropertyWord, GeaObjectProperty>(SQL.ToString(), (V, VW) =>
        {
            GeaObjectProperty propery;
            if (propertys.TryGetValue(V.Id, out propery) == false)
            {
                propertys.Add(V.Id, V);
                propery = V;
            }
            // With the LEFT JOIN, a property without words still yields one row, and the word
            // passed here may then be null or empty; only a joined word is added.
            if (VW != null && VW.GeaObjectPropertyId == V.Id)
            {
                propery.Words.Add(VW);
            }
            return propery;
        }, splitOn: "GEAObjectID");

        // Distinct drops the repeated references to the one shared instance. FirstOrDefault gives
        // null when no non-excluded property has this id.
        return List.Distinct().FirstOrDefault();
    }
    /// <summary>
    /// Folds rows as GetGeaObjectPropertyById does, but over every property of the object under the
    /// given semantic word. The result is empty when none match.
    /// </summary>
    public IEnumerable<GeaObjectProperty> GetGeaObjectProperty(int objectId, int objectSemanticWordId)
    {
        StringBuilder SQL = new StringBuilder();
        SQL.Append(" SELECT GP.*, GP.Id AS GEAObjectID, GPW.*  ");
        SQL.Append("  FROM GeaObjectProperty GP ");
        SQL.Append("  LEFT JOIN GeaObjectPropertyWord GPW ON GP.Id = GPW.GeaObjectPropertyId  AND GPW.Status NOT LIKE '%\":4,%' ");
        SQL.Append(" WHERE GP.Status NOT LIKE '%\":4,%' ");
        SQL.Append("  AND GP.ObjectId = " + objectId);
        SQL.Append("  AND GP.ObjectSemanticWordId = " + objectSemanticWordId);

        Dictionary<int, GeaObjectProperty> propertys = new Dictionary<int, GeaObjectProperty>();
        var List = dbCon.Connection.Query<GeaObjectProperty, GeaObjectPropertyWord, GeaObjectProperty>(SQL.ToString(), (V, VW) =>
        {
            GeaObjectProperty propery;
            if (propertys.TryGetValue(V.Id, out propery) == false)
            {
                propertys.Add(V.Id, V);
                propery = V;
            }
            if (VW != null && VW.GeaObjectPropertyId == V.Id)
            {
                propery.Words.Add(VW);
            }
            return propery;
        }, splitOn: "GEAObjectID");

        return List.Distinct();
    }

    public int GetGeaObjectPropertyNextSequence(int objectId, int objectSemanticWordId)
    {
        StringBuilder SQL = new StringBuilder();
        // MAX over no rows is NULL, so the CASE yields 1 for the first property. With sequences 1,
        // 2 and 5 already stored, it yields 6.
        SQL.Append(" SELECT case when MAX(Sequence) IS NOT NULL then MAX(Sequence) + 1 else 1 end  AS Sequence  ");
        SQL.Append(" FROM GeaObjectProperty GP ");
        SQL.Append(" WHERE GP.Status NOT LIKE '%\":4,%' ");
        SQL.Append(" AND GP.ObjectId = " + objectId);
        SQL.Append(" AND GP.ObjectSemanticWordId = " + objectSemanticWordId);

        var List = dbCon.Connection.Query<int>(SQL.ToString());
        return List.FirstOrDefault();
    }
    /// <summary>
    /// True when another live property of the same object under the same semantic word already has
    /// a word of the given purpose whose value matches propertyValue.
    /// </summary>
    public bool IsGEAObjectPropertyExistsWithName(int propertyId, int objectId, int objectSemanticWordId, string propertyValue, int wordPurpose)
    {
        StringBuilder SQL = new StringBuilder();
        SQL.Append(" SELECT case when Count(GP.Id) > 0 then 1 else 0 end ");
        SQL.Append(" FROM GeaObjectProperty GP  ");
        // Word purpose is tested in the join condition, so only words of that purpose are joined.
        // The W.Value test in WHERE then drops properties that have no such word.
        SQL.Append(" LEFT JOIN GeaObjectPropertyWord GPW ON GP.Id = GPW.GeaObjectPropertyId  AND GPW.Status NOT LIKE '%\":4,%' AND GPW.WordPurpose = " + wordPurpose);
        SQL.Append(" LEFT JOIN Word W ON GPW.WordId = W.Id ");
        SQL.Append(" WHERE GP.Status NOT LIKE '%\":4,%' ");
        SQL.Append(" AND GP.ObjectSemanticWordId = " + objectSemanticWordId);
        SQL.Append(" AND GP.ObjectId = " + ParameterPrefix + "objectId");
        // LIKE treats wildcards in propertyValue as patterns. When isSql is false only the column
        // is lowercased, so a match then needs propertyValue already in lowercase.
        SQL.Append(" AND " + (isSql ? "W.Value" : "Lower(W.Value)") + " LIKE " + ParameterPrefix + "propertyValue");
        // A positive propertyId leaves that row out, so a property is not counted as its own
        // duplicate. Zero or less checks every row.
        if (propertyId > 0)
        {
            SQL.Append(" AND GP.id <> " + propertyId);
        }
        // The CASE returns 1 or 0, which Dapper reads as true or false.
        var List = dbCon.Connection.Query<bool>(SQL.ToString(), new { propertyValue, objectId });
        return List.FirstOrDefault();
    }
}
