/*
 * Lets one component work in several modes. Derived classes register evaluation units, each
 * holding its own params and menus. The constructor activates the default unit, or the first, and
 * registers that unit's params on the component. SolveInstance passes the data access to the
 * override together with the active unit. Switching a unit swaps the params, calls the reset hook,
 * lays the attributes out again and expires the solution. Write and Read store the active unit's
 * name and every menu of every unit by position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace SeltaDex.UIWidgets
{
    /// <summary>
    /// A parameter of an evaluation unit.
    /// </summary>
    public class ExtendedPlug
    {
        public ExtendedPlug(IGH_Param parameter)
        {
            Parameter = parameter;
        }

        public IGH_Param Parameter { get; }
    }

    /// <summary>
    /// One way a switcher component works: its own params (after the component's) and menus.
    /// </summary>
    public class EvaluationUnit
    {
        // The fourth argument, an evaluation delegate, is passed as null by every caller: the component's SolveInstance evaluates.
        public EvaluationUnit(string name, string displayName, string description, Delegate evaluationDelegate = null)
        {
            Name = name;
            DisplayName = displayName;
            Description = description;
        }

        public string Name { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public Bitmap Icon { get; set; }

        public List<ExtendedPlug> Inputs { get; } = new List<ExtendedPlug>();

        public List<ExtendedPlug> Outputs { get; } = new List<ExtendedPlug>();

        public List<GH_ExtendableMenu> Menus { get; } = new List<GH_ExtendableMenu>();

        /// <summary>
        /// Describe sets the name, nickname, description and access on the very param passed in. A
        /// default value goes into that same param's persistent data.
        /// </summary>
        public void RegisterInputParam(IGH_Param param, string name, string nickName, string description, GH_ParamAccess access = GH_ParamAccess.item, IGH_Goo defaultValue = null)
        {
            Inputs.Add(new ExtendedPlug(Describe(param, name, nickName, description, access)));
            if (defaultValue != null)
            {
                param.SetPersistentData(defaultValue);
            }
        }

        public void RegisterOutputParam(IGH_Param param, string name, string nickName, string description, GH_ParamAccess access = GH_ParamAccess.item)
        {
            Outputs.Add(new ExtendedPlug(Describe(param, name, nickName, description, access)));
        }

        public void AddMenu(GH_ExtendableMenu menu)
        {
            Menus.Add(menu);
        }

        /// <summary>
        /// Returns the same object it changed, so each plug wraps the caller's own param instance.
        /// </summary>
        private static IGH_Param Describe(IGH_Param param, string name, string nickName, string description, GH_ParamAccess access)
        {
            param.Name = name;
            param.NickName = nickName;
            param.Description = description;
            param.Access = access;
            return param;
        }
    }

    public class EvaluationUnitManager
    {
        /// <summary>
        /// Units keep registration order. That index names the "Unit" chunk on save and picks the
        /// unit menu's button, so the order must be the same when saving and when loading.
        /// </summary>
        public List<EvaluationUnit> Units { get; } = new List<EvaluationUnit>();

        public void RegisterUnit(EvaluationUnit unit)
        {
            Units.Add(unit);
        }
    }

    /// <summary>
    /// A part of a switcher component that registers one evaluation unit and solves it.
    /// </summary>
    public abstract class SubComponent
    {
        public GH_SwitcherComponent Parent_Component { get; set; }

        public abstract string name();

        public abstract string display_name();

        public abstract void registerEvaluationUnits(EvaluationUnitManager mngr);

        public abstract void OnComponentLoaded();

        /// <summary>
        /// Reports its outcome through msg and level as well as through DA.
        /// </summary>
        public abstract void SolveInstance(IGH_DataAccess DA, out string msg, out GH_RuntimeMessageLevel level);
    }

    /// <summary>
    /// A component with evaluation units: the active unit's params come after the component's own,
    /// its menus show under the component, and choosing another unit swaps its params in and solves again.
    /// </summary>
    public abstract class GH_SwitcherComponent : GH_Component
    {
        protected GH_SwitcherComponent(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        {
            // RegisterEvaluationUnits is virtual and runs here, before the constructor body of any
            // derived class, so an override can't rely on state that such a body sets.
            RegisterEvaluationUnits(EvalUnits);
            // A DefaultEvaluationUnit that matches no unit falls back to the first unit. With no
            // units, ActiveUnit stays null and no params are added.
            ActivateUnit(EvalUnits.Units.FirstOrDefault(x => x.Name == DefaultEvaluationUnit) ?? EvalUnits.Units.FirstOrDefault());
        }

        public EvaluationUnitManager EvalUnits { get; } = new EvaluationUnitManager();

        public EvaluationUnit ActiveUnit { get; private set; }

        public virtual string UnitMenuName => "Evaluation Units";

        protected virtual string DefaultEvaluationUnit => null;

        protected abstract void RegisterEvaluationUnits(EvaluationUnitManager mngr);

        protected abstract void SolveInstance(IGH_DataAccess DA, EvaluationUnit unit);

        /// <summary>
        /// Sealed so every solve goes through the unit overload with the active unit; a component
        /// with no units passes null.
        /// </summary>
        protected sealed override void SolveInstance(IGH_DataAccess DA)
        {
            SolveInstance(DA, ActiveUnit);
        }

        protected virtual void OnComponentLoaded()
        {
        }

        protected virtual void OnComponentReset(GH_ExtendableComponentAttributes attr)
        {
        }

        public override void CreateAttributes()
        {
            // Every switcher gets switcher attributes, so the unit menu appears whenever there are
            // two or more units.
            m_attributes = new GH_SwitcherComponentAttributes(this);
        }

        /// <summary>Makes the named unit active and solves again (the unit menu calls this on a click).</summary>
        public void SwitchUnit(string unitName)
        {
            // First throws when no unit has this name. Picking the already active unit returns
            // before anything is reset or solved.
            EvaluationUnit unit = EvalUnits.Units.First(x => x.Name == unitName);
            if (unit == ActiveUnit)
            {
                return;
            }
            // The params are swapped first so the reset hook and the new layout both see the new
            // unit's params and menus. The solution is expired last, so the next solve uses the
            // new unit.
            ActivateUnit(unit);
            OnComponentReset(Attributes as GH_ExtendableComponentAttributes);
            Attributes.PerformLayout();
            ExpireSolution(true);
        }

        private void ActivateUnit(EvaluationUnit unit)
        {
            // The old unit's params are removed before the new ones are added. A unit keeps its
            // plug objects, so switching back registers the same param instances again.
            if (ActiveUnit != null)
            {
                ActiveUnit.Inputs.ForEach(x => Params.UnregisterInputParameter(x.Parameter));
                ActiveUnit.Outputs.ForEach(x => Params.UnregisterOutputParameter(x.Parameter));
            }
            ActiveUnit = unit;
            if (unit != null)
            {
                unit.Inputs.ForEach(x => Params.RegisterInputParam(x.Parameter));
                unit.Outputs.ForEach(x => Params.RegisterOutputParam(x.Parameter));
            }
        }

        #region Write/Read: the active unit and the state of every control of every unit

        public override bool Write(GH_IWriter writer)
        {
            // An empty name is written when no unit is active; Read looks this name up among the
            // units.
            writer.SetString("ActiveUnit", ActiveUnit?.Name ?? "");
            for (int i = 0; i < EvalUnits.Units.Count; i++)
            {
                // Chunks are keyed by position, "Unit" i and then "Menu" j, so units and menus
                // must come in the same order when the file is read back.
                GH_IWriter unitChunk = writer.CreateChunk("Unit", i);
                for (int j = 0; j < EvalUnits.Units[i].Menus.Count; j++)
                {
                    EvalUnits.Units[i].Menus[j].Write(unitChunk.CreateChunk("Menu", j));
                }
            }
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            string unitName = "";
            // A missing or unknown name keeps the unit the constructor chose. A known name is
            // activated before base.Read runs, so the saved unit's params are registered when
            // base.Read reads them.
            if (reader.TryGetString("ActiveUnit", ref unitName) && EvalUnits.Units.Any(x => x.Name == unitName))
            {
                ActivateUnit(EvalUnits.Units.First(x => x.Name == unitName));
            }
            for (int i = 0; i < EvalUnits.Units.Count; i++)
            {
                GH_IReader unitChunk = reader.FindChunk("Unit", i);
                // A missing unit or menu chunk is skipped, and those controls keep their current
                // state.
                for (int j = 0; unitChunk != null && j < EvalUnits.Units[i].Menus.Count; j++)
                {
                    GH_IReader menuChunk = unitChunk.FindChunk("Menu", j);
                    if (menuChunk != null)
                    {
                        EvalUnits.Units[i].Menus[j].Read(menuChunk);
                    }
                }
            }
            bool read = base.Read(reader);
            // Runs after base.Read, so the override sees the params restored by base.Read as well
            // as the menu controls restored above.
            OnComponentLoaded();
            return read;
        }

        #endregion
    }
}
