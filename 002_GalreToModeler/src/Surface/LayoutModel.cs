/*
 * Arranges the types of a project into concentric levels around one center type. Level 0 holds
 * only the center, and each constructor call appends deeper levels recursively until no new type
 * turns up. AllTypes, keyed by full CLR name, is checked before a type is placed so that it is not
 * offered again. Without useRelations, a level takes every type linked to the level above by a
 * relation, by inheritance or by an enumeration property, and FillLevels may then pull types
 * upward. With useRelations, a level takes the top-ranked types by a cached relation factor.
 * GetAll and GetBiggest build one model per entity and enumeration and rank the models with
 * LayoutModelComparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// One ring of the layout: the types placed at one distance from the center. Previous and Next
    /// look the level up by Index in Model.Levels, so they are only right while Index equals the
    /// level's position in that list.
    /// </summary>
    public class LayoutModelLevel
    {
        internal LayoutModelLevel(LayoutModel model, int index)
        {
            Model = model;
            Index = index;
            Types = new List<BaseType>();
        }

        public LayoutModel Model { get; private set; }

        public int Index { get; private set; }

        public IList<BaseType> Types { get; private set; }

        public LayoutModelLevel Previous
        {
            get
            {
                if (IsRoot)
                    return null;

                return Model.Levels[Index - 1];
            }
        }

        public LayoutModelLevel Next
        {
            get
            {
                if (IsLast)
                    return null;

                return Model.Levels[Index + 1];
            }
        }

        /// <summary>
        /// True when no level follows in Model.Levels; with 3 levels, index 2 gives 3 &gt;= 3.
        /// </summary>
        public bool IsLast => Index + 1 >= Model.Levels.Count;

        public bool IsRoot => Index == 0;
    }

    public class LayoutModel
    {
        /// <summary>
        /// Besides defaulting MinTypesPerLevel, it is used directly as the per-type cap in
        /// BuildRelationsLevel, the divisor in GetRelationFactor and the limit in
        /// CountCommonRelations.
        /// </summary>
        private const int DefaultMinTypesPerLevel = 8;
        private const double EnumEntityRelationFactor = 0.25;

        /// <summary>
        /// These caches are shared by every LayoutModel and keyed by ClrFullTypeName: sorted
        /// related types per type, and relation factors per ordered pair of types. Nothing here
        /// removes entries, so a type whose links change keeps its cached results.
        /// </summary>
        private static readonly Dictionary<string, List<BaseType>> _relatedTypes = new Dictionary<string, List<BaseType>>();
        private static readonly Dictionary<string, Dictionary<string, double>> _relationFactors = new Dictionary<string, Dictionary<string, double>>();

        /// <summary>
        /// The public constructors chain to this one, so MinTypesPerLevel is already 8 when levels
        /// are filled.
        /// </summary>
        private LayoutModel()
        {
            MinTypesPerLevel = DefaultMinTypesPerLevel;
        }

        public LayoutModel(BaseType center, LayoutModelOptions options)
            : this(center, false, true, options)
        {
        }

        /// <summary>
        /// Options is assigned before building because GetRelatedTypes reads it. All levels are
        /// built inside the constructor, so changing MinTypesPerLevel or Options afterwards does
        /// not rebuild this model.
        /// </summary>
        public LayoutModel(BaseType center, bool useRelations, bool fillLevels, LayoutModelOptions options)
            : this()
        {
            if (center == null)
                throw new ArgumentNullException("center");

            Center = center;
            Options = options;

            // fill levels
            Levels = new List<LayoutModelLevel>();
            var level = new LayoutModelLevel(this, 0);
            level.Types.Add(center);
            Levels.Add(level);

            // get all types related to another type from deeper level
            AllTypes = new Dictionary<string, BaseType>();
            // Registering the center first keeps it from being offered again as a related type of
            // its neighbours.
            AllTypes.Add(center.ClrFullTypeName, center);

            if (useRelations)
            {
                // Relation-ranked mode never calls FillLevels, so fillLevels has no effect here.
                BuildRelationsLevel(1);
            }
            else
            {
                BuildLevel(1);

                if (fillLevels)
                {
                    FillLevels();
                }
            }
        }

        public LayoutModelOptions Options
        {
            get;
            set;
        }

        public BaseType Center { get; private set; }

        // string is the full type name
        public IDictionary<string, BaseType> AllTypes { get; private set; }

        public IList<LayoutModelLevel> Levels { get; private set; }

        public int MinTypesPerLevel { get; set; }

        /// <summary>
        /// Tops up each middle level to MinTypesPerLevel times its index by taking the last type of
        /// the nearest non-empty deeper level. With the default 8, level 1 needs 8 and level 2
        /// needs 16. If level 1 has 3 and level 2 has 10, five are moved up, leaving 5 on level 2,
        /// which then pulls from level 3. The last level is never topped up, and moved types stay
        /// in AllTypes. When every deeper level is empty, the whole method returns.
        /// </summary>
        private void FillLevels()
        {
            for (int i = 1; i < Levels.Count - 1; i++)
            {
                LayoutModelLevel level = Levels[i];
                LayoutModelLevel nextLevel = Levels[i + 1];

                while (level.Types.Count < this.MinTypesPerLevel * i)
                {
                    // Skips emptied deeper levels; the search restarts at i + 1 for each level i.
                    while (nextLevel.Types.Count == 0)
                    {
                        nextLevel = nextLevel.Next;
                        if (nextLevel == null)
                            return;
                    }

                    level.Types.Add(nextLevel.Types[nextLevel.Types.Count - 1]);
                    nextLevel.Types.RemoveAt(nextLevel.Types.Count - 1);
                }
            }
        }

        /// <summary>
        /// Builds level index from the types of level index - 1, appends it and recurses until a
        /// level yields no new type, so the recursion depth equals the number of levels added.
        /// Returns the new level, or null when it would be empty; the recursive call's result is
        /// not used.
        /// </summary>
        private LayoutModelLevel BuildLevel(int index)
        {
            // construit le niveau suivant en fonction de l'actuel
            LayoutModelLevel level = Levels[index - 1];

            DistinctDictionary<BaseType> relatedTypes = new DistinctDictionary<BaseType>(GetRelatedTypes(level));
            if (relatedTypes.Count == 0)
                return null; // next level is empty

            LayoutModelLevel nextLevel = new LayoutModelLevel(this, index);

            foreach (BaseType type in relatedTypes)
            {
                nextLevel.Types.Add(type);
                // Dictionary.Add throws ArgumentException if the same full name is already a key.
                this.AllTypes.Add(type.ClrFullTypeName, type);
            }

            Levels.Add(nextLevel);

            BuildLevel(index + 1);

            return nextLevel;
        }

        /// <summary>
        /// Lazily yields the types directly linked to type that are not yet keys of allTypes, so
        /// the dictionary's state at enumeration time decides what is skipped. For an entity, each
        /// flag in options hides one kind of link: internal non-self relations, the project base
        /// entity and descendants, or the project enumerations of its properties. For an
        /// enumeration, it yields each project entity once per property of that enumeration type.
        /// Any other type yields nothing.
        /// </summary>
        internal static IEnumerable<BaseType> GetRelatedTypes(BaseType type, IDictionary<string, BaseType> allTypes, LayoutModelOptions options)
        {
            Entity entity = type as Entity;
            if (entity != null)
            {
                // Options is a flags value; a kind of link is hidden only when its bit is set.
                if ((options & LayoutModelOptions.HideRelations) != LayoutModelOptions.HideRelations)
                {
                    foreach (Relation relation in entity.Relations)
                    {
                        if (relation.RelationOrigin == RelationOrigin.Internal && // same project as center type
                            !relation.IsSelf) // no horizontal relation
                        {
                            if (!allTypes.ContainsKey(relation.RelatedEntity.ClrFullTypeName)) // relation is not already added
                                yield return relation.RelatedEntity;
                        }
                    }
                }

                if ((options & LayoutModelOptions.HideDerivations) != LayoutModelOptions.HideDerivations)
                {
                    if (entity.IsProjectDerived && !allTypes.ContainsKey(entity.BaseEntity.ClrFullTypeName))
                        yield return entity.BaseEntity;

                    foreach (Entity derived in entity.Descendants)
                    {
                        if (allTypes.ContainsKey(derived.ClrFullTypeName))
                            continue;

                        yield return derived;
                    }
                }

                if ((options & LayoutModelOptions.HideEnumerations) != LayoutModelOptions.HideEnumerations)
                {
                    foreach (Property property in entity.Properties)
                    {
                        if (property.ProjectEnumeration == null ||
                            allTypes.ContainsKey(property.ProjectEnumeration.ClrFullTypeName))
                            continue;

                        yield return property.ProjectEnumeration;
                    }
                }

                yield break;
            }

            Enumeration enumeration = type as Enumeration;
            if (enumeration != null)
            {
                foreach (Entity e in enumeration.Project.Entities)
                {
                    foreach (Property p in e.Properties)
                    {
                        if (p.ProjectEnumeration != enumeration ||
                            allTypes.ContainsKey(e.ClrFullTypeName))
                            continue;

                        yield return e;
                    }
                }
                yield break;
            }
        }

        /// <summary>
        /// Chains the static overload over the level's types with the model's AllTypes and Options;
        /// for the root level, Center is queried first.
        /// </summary>
        private IEnumerable<BaseType> GetRelatedTypes(LayoutModelLevel level)
        {
            if (level.IsRoot)
            {
                foreach (BaseType type in GetRelatedTypes(Center, AllTypes, Options))
                {
                    yield return type;
                }
            }

            foreach (BaseType type in level.Types)
            {
                foreach (BaseType relatedType in GetRelatedTypes(type, AllTypes, Options))
                {
                    yield return relatedType;
                }
            }
        }

        /// <summary>
        /// For each type of the previous level, takes its first eight types by relation factor and
        /// adds those not yet placed; the cap is DefaultMinTypesPerLevel, not MinTypesPerLevel. The
        /// level is appended and the next one built only if AllTypes grew. Otherwise the empty
        /// level is returned without being added to Levels.
        /// </summary>
        private LayoutModelLevel BuildRelationsLevel(int index)
        {
            LayoutModelLevel nextLevel = new LayoutModelLevel(this, index);

            LayoutModelLevel level = Levels[index - 1];

            // Comparing this count afterwards tells whether any type was placed on the new level.
            int allTypesCount = AllTypes.Count;

            foreach (BaseType type in level.Types)
            {
                IList<BaseType> sortedTypes = LayoutModel.GetSortedRelatedTypes(type);
                int count = Math.Min(DefaultMinTypesPerLevel, sortedTypes.Count);

                for (int i = 0; i < count; i++)
                {
                    if (AllTypes.ContainsKey(sortedTypes[i].ClrFullTypeName))
                        continue;

                    nextLevel.Types.Add(sortedTypes[i]);
                    AllTypes.Add(sortedTypes[i].ClrFullTypeName, sortedTypes[i]);
                }
            }

            if (allTypesCount != AllTypes.Count)
            {
                Levels.Add(nextLevel);
                BuildRelationsLevel(index + 1);
            }

            return nextLevel;
        }
        /// <summary>
        /// Returns every other entity and enumeration of the type's project with a positive
        /// relation factor to type, highest factor first; List.Sort leaves the order of equal
        /// factors undefined. The list is computed once per full type name, and the cached instance
        /// is then returned to every caller, so changing it changes later results.
        /// </summary>
        public static IList<BaseType> GetSortedRelatedTypes(BaseType type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            List<BaseType> list;
            if (!_relatedTypes.TryGetValue(type.ClrFullTypeName, out list))
            {
                list = new List<BaseType>();
                foreach (Entity entity in type.Project.Entities)
                {
                    // Reference comparison; the type itself would score 1.0 and is left out.
                    if (entity == type)
                        continue;

                    if (GetRelationFactor(type, entity) > 0)
                        list.Add(entity);
                }

                foreach (Enumeration enumeration in type.Project.Enumerations)
                {
                    if (enumeration == type)
                        continue;

                    if (GetRelationFactor(type, enumeration) > 0)
                        list.Add(enumeration);
                }

                list.Sort(new RelationFactorComparer(type));
                _relatedTypes.Add(type.ClrFullTypeName, list);
            }
            return list;
        }

        /// <summary>
        /// Scores how closely two types are linked and caches the score under type1's, then
        /// type2's, full name; identical types score 1.0 without caching. An entity and an
        /// enumeration score 0.25 when a property of the entity uses that enumeration, else 0, and
        /// two enumerations score 0. Two entities score 1.0 if either is the other's direct base.
        /// Otherwise they score 0.5 for an internal relation in either direction, plus 0.4 × common
        /// related entities / 8. Related with 3 in common gives 0.5 + 1.2 / 8 = 0.65, and the count
        /// stops at 7, so the score stays at most 0.85.
        /// </summary>
        public static double GetRelationFactor(BaseType type1, BaseType type2)
        {
            if (type1 == null)
                throw new ArgumentNullException("type1");

            if (type2 == null)
                throw new ArgumentNullException("type2");

            if (type1 == type2)
                return 1.0;

            // A branch that assigns nothing leaves factor at -1, or at the 0 that a failed
            // TryGetValue writes; both are stored as 0.
            double factor = -1.0;
            Dictionary<string, double> dico;
            if (_relationFactors.TryGetValue(type1.ClrFullTypeName, out dico))
            {
                if (dico.TryGetValue(type2.ClrFullTypeName, out factor))
                    return factor;
            }
            else
            {
                dico = new Dictionary<string, double>();
                _relationFactors.Add(type1.ClrFullTypeName, dico);
            }

            // enum1 holds type2 and enum2 holds type1, when they are enumerations.
            Enumeration enum1 = type2 as Enumeration;
            Enumeration enum2 = type1 as Enumeration;
            if (enum2 != null)
            {
                if (enum1 == null)
                {
                    // A type that is not an enumeration is cast to Entity, so any other BaseType
                    // kind throws InvalidCastException here and in the casts below.
                    Entity entity = (Entity)type2;
                    foreach (Property p in entity.Properties)
                    {
                        if (p.ProjectEnumeration == enum2)
                        {
                            factor = EnumEntityRelationFactor;
                            break;
                        }
                    }
                }
            }
            else if (enum1 != null)
            {
                Entity entity = (Entity)type1;
                foreach (Property p in entity.Properties)
                {
                    if (p.ProjectEnumeration == enum1)
                    {
                        factor = EnumEntityRelationFactor;
                        break;
                    }
                }
            }
            else
            {
                Entity entity1 = (Entity)type1;
                Entity entity2 = (Entity)type2;

                if (entity1.BaseEntity == entity2 || entity2.BaseEntity == entity1)
                {
                    factor = 1.0;
                }
                else
                {
                    if (IsRelated(entity1, entity2) || IsRelated(entity2, entity1))
                    {
                        factor = 0.5;
                    }
                    else
                    {
                        factor = 0;
                    }

                    int count = CountCommonRelations(entity1, entity2);
                    // The integer count is multiplied by 0.4 in double arithmetic, so 3 common
                    // relations add 0.15.
                    factor += (0.4 * count) / DefaultMinTypesPerLevel;
                }
            }

            if (factor < 0)
                factor = 0;

            dico.Add(type2.ClrFullTypeName, factor);

            return factor;
        }

        /// <summary>
        /// Counts the relations of entity2 that point to an entity entity1 also relates to,
        /// whatever their origin. Each matching relation counts, even two to the same entity, and
        /// counting stops at 7.
        /// </summary>
        private static int CountCommonRelations(Entity entity1, Entity entity2)
        {
            DistinctDictionary<Entity> entities = new DistinctDictionary<Entity>();
            foreach (Relation r in entity1.Relations)
            {
                entities.Add(r.RelatedEntity);
            }

            int count = 0;
            foreach (Relation r in entity2.Relations)
            {
                if (entities.Contains(r.RelatedEntity))
                {
                    ++count;

                    if (count == DefaultMinTypesPerLevel - 1)
                        break;
                }
            }
            return count;
        }

        /// <summary>
        /// Orders types by descending relation factor to _type: Compare passes y first, so a higher
        /// factor sorts earlier. Each comparison goes through the GetRelationFactor cache.
        /// </summary>
        private class RelationFactorComparer : IComparer<BaseType>
        {
            private BaseType _type;

            public RelationFactorComparer(BaseType type)
            {
                _type = type;
            }

            int IComparer<BaseType>.Compare(BaseType x, BaseType y)
            {
                return GetRelationFactor(_type, y).CompareTo(GetRelationFactor(_type, x));
            }
        }

        /// <summary>
        /// Only relations of internal origin count here, unlike in CountCommonRelations.
        /// </summary>
        private static bool IsRelated(Entity entity1, Entity entity2)
        {
            foreach (Relation r in entity1.Relations)
            {
                if (r.RelationOrigin == RelationOrigin.Internal && r.RelatedEntity == entity2)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the model ranked first by LayoutModelComparer in descending order: the most
        /// placed types, then the most types on level 1. Returns null when the project has no
        /// entities and no enumerations.
        /// </summary>
        public static LayoutModel GetBiggest(Project project, bool useRelations, bool fillLevels)
        {
            // The cast holds because GetAll builds and returns a List<LayoutModel>.
            List<LayoutModel> list = (List<LayoutModel>)GetAll(project, useRelations, fillLevels);
            if (list.Count == 0)
                return null;

            list.Sort(new LayoutModelComparer(ListSortDirection.Descending));

            return list[0];
        }

        /// <summary>
        /// Every model uses LayoutModelOptions.None. The models are built one after another, so in
        /// relation mode the later ones reuse the static caches filled by the earlier ones.
        /// </summary>
        public static IList<LayoutModel> GetAll(Project project, bool useRelations, bool fillLevels)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            List<LayoutModel> list = new List<LayoutModel>();
            
            foreach (Entity entity in project.Entities)
            {
                LayoutModel model = new LayoutModel(entity, useRelations, fillLevels, LayoutModelOptions.None);
                list.Add(model);
            }

            foreach (Enumeration enumeration in project.Enumerations)
            {
                LayoutModel model = new LayoutModel(enumeration, useRelations, fillLevels, LayoutModelOptions.None);
                list.Add(model);
            }

            return list;
        }

        /// <summary>
        /// In ascending order, models compare by AllTypes count, then by the type count on level 1;
        /// null sorts below any model.
        /// </summary>
        public class LayoutModelComparer : IComparer<LayoutModel>
        {
            private ListSortDirection _direction;

            public LayoutModelComparer(ListSortDirection direction)
            {
                _direction = direction;
            }

            /// <summary>
            /// Protected virtual, so a subclass can change the ascending rule while the interface
            /// method keeps the direction handling.
            /// </summary>
            protected virtual int Compare(LayoutModel x, LayoutModel y)
            {
                if (x == null)
                {
                    if (y == null)
                        return 0;

                    return -1;
                }

                if (y == null)
                    return 1;

                // Only models that placed the same number of types fall through to the level 1
                // comparison.
                if (x.AllTypes.Count != y.AllTypes.Count)
                {
                    int a = x.AllTypes.Count;
                    return a.CompareTo(y.AllTypes.Count);
                }

                if (x.Levels.Count < 2)
                {
                    if (y.Levels.Count >= 2)
                        return 1;

                    return 0;
                }

                if (y.Levels.Count < 2)
                    return -1;

                // With equal totals, the wider first ring ranks higher: 12 types on level 1 beats
                // 5.
                return x.Levels[1].Types.Count.CompareTo(y.Levels[1].Types.Count);
            }

            int IComparer<LayoutModel>.Compare(LayoutModel x, LayoutModel y)
            {
                // Swapping x and y reverses the order without negating the result.
                if (_direction == ListSortDirection.Descending)
                {
                    return Compare(y, x);
                }

                return Compare(x, y);

            }
        }
    }
}
