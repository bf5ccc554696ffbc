namespace LibraGH.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LibraGH.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static System.Drawing.Bitmap icon_apply_transformation
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_apply_transformation", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_automatic_placement_24x24
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_automatic_placement_24x24", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_build_custom_forceset
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_build_custom_forceset", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_build_domain
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_build_domain", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_build_model
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_build_model", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_constraints
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_constraints", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_deconstruct_custom_forceset
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_deconstruct_custom_forceset", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_deconstruct_domain
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_deconstruct_domain", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_deconstruct_model
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_deconstruct_model", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_dse_exploration
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_dse_exploration", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_dse_reader
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_dse_reader", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_dse_storage
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_dse_storage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_force_selection_rule
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_force_selection_rule", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_forceset_domain
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_forceset_domain", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_forceset_selection_rule
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_forceset_selection_rule", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_indeterminacies_rule
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_indeterminacies_rule", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_model_export
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_model_export", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_model_geometry
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_model_geometry", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_model_history
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_model_history", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_model_metrics
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_model_metrics", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_model_param
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_model_param", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_model_topology
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_model_topology", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_node_placement_rule
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_node_placement_rule", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_question
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_question", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_rebuild_model
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_rebuild_model", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_select_bar
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_select_bar", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_select_force
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_select_force", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_select_node
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_select_node", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_spider_graph
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_spider_graph", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_transformation_policy
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_transformation_policy", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_transformation_policy_advanced
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_transformation_policy_advanced", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_transformation_policy_fast
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_transformation_policy_fast", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_undo_model
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_undo_model", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_visualize_domain
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_visualize_domain", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static System.Drawing.Bitmap icon_visualize_forceset
        {
            get
            {
                object obj = ResourceManager.GetObject("icon_visualize_forceset", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
