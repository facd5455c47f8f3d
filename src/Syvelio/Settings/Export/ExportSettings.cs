/*
 * Holds export settings read from Godot project settings through SettingsUtils: two booleans, an
 * image build behavior, and separate development, staging and production values for a Scaleway
 * region and registry namespace. The static RegisterEditorSettings declares the keys with defaults
 * and editor hints. The constructor reads them once through LoadFromProjectSettings, using each
 * property's initial value as the fallback. Only ImageBuildBehavior writes back when assigned; the
 * other properties change only on load. Key strings appear in both methods, so renaming a key
 * means editing both.
 */
using Godot;
using System;
using Syvelio.Settings.App.Base;
using Syvelio.Utilities;

namespace Syvelio.Settings.Export
{
    public class ExportSettings : IExportSettings, ISyvelioSettings
    {
        public ExportSettings()
        {
            // Property initializers have already run here, so every read below gets those initial
            // values as its default. Later edits to project settings are not seen by this
            // instance.
            LoadFromProjectSettings();
        }

        public bool ArchiveLinuxBuildToTar { get; private set; } = true;
        public bool DisableLightsOnExport { get; private set; } = true;
        
        /// <summary>
        /// The loader writes this field directly, so reading the value does not go through the
        /// public setter, which would save it straight back.
        /// </summary>
        private ImageBuildBehavior _imageBuildBehavior = ImageBuildBehavior.BuildAndPushImageToScaleway;
        
        /// <summary>
        /// This value is only the fallback passed to the loader. Its Development, Staging and
        /// Production members become the defaults for the three region keys.
        /// </summary>
        public DeploymentEnvVar<string> ScalewayRegion { get; private set; } =
            new("fr-par", "fr-par", "fr-par");
        
        /// <summary>
        /// All three environments stay empty strings unless a registry_namespace key supplies a
        /// value.
        /// </summary>
        public DeploymentEnvVar<string> ScalewayRegistryNamespace { get; private set; } =
            new("", "", "");
        
        public ImageBuildBehavior ImageBuildBehavior
        {
            get => _imageBuildBehavior;
            // Every assignment is saved at once, even when the new value equals the current one.
            set
            {
                _imageBuildBehavior = value;
                // The stored path is the prefix plus the constant, giving
                // "syvelio/export/agones/image_build_behavior"; the constant alone is not the
                // full key.
                SettingsUtils.SaveSetting("syvelio/export/" + ImageBuildBehaviorSettingsPath,value.ToString());
            }
        }


        public const string ArchiveTarSettingsPath = "syvelio/export/archive_linux_build_to_tar";
        public const string DisableLightsSettingsPath = "syvelio/export/disable_lights_on_export";
        /// <summary>
        /// Relative to "syvelio/export/", unlike the two paths above which are already complete.
        /// </summary>
        public const string ImageBuildBehaviorSettingsPath = "agones/image_build_behavior";
        

        private void LoadFromProjectSettings()
        {
            ArchiveLinuxBuildToTar = SettingsUtils.GetBool(ArchiveTarSettingsPath, defaultValue: ArchiveLinuxBuildToTar);
            DisableLightsOnExport = SettingsUtils.GetBool(DisableLightsSettingsPath, defaultValue: DisableLightsOnExport);

            // The value is stored as an enum member name, so what the setter's ToString() writes
            // parses back here. An unknown name falls back to BuildAndPushImageToScaleway instead
            // of throwing.
            var imageBehaviorRaw = SettingsUtils.GetString("syvelio/export/" + ImageBuildBehaviorSettingsPath, ImageBuildBehavior.BuildAndPushImageToScaleway.ToString());
            _imageBuildBehavior = Enum.TryParse<ImageBuildBehavior>(imageBehaviorRaw, out var parsedBehavior)
                ? parsedBehavior
                : ImageBuildBehavior.BuildAndPushImageToScaleway;
            
            // Each environment is read on its own, with the current member as its default. The
            // property is then replaced with a new DeploymentEnvVar built in dev, stage, prod
            // order.
            var scalewayRegionDev = SettingsUtils.GetString("syvelio/export/agones/scaleway_region/dev", ScalewayRegion.Development);
            var scalewayRegionStage = SettingsUtils.GetString("syvelio/export/agones/scaleway_region/stage", ScalewayRegion.Staging);
            var scalewayRegionProd = SettingsUtils.GetString("syvelio/export/agones/scaleway_region/prod", ScalewayRegion.Production);
            ScalewayRegion = new DeploymentEnvVar<string>(scalewayRegionDev, scalewayRegionStage, scalewayRegionProd);
            
            var scalewayRegistryNamespaceDev = SettingsUtils.GetString("syvelio/export/agones/scaleway_registry_namespace/dev", ScalewayRegistryNamespace.Development);
            var scalewayRegistryNamespaceStage = SettingsUtils.GetString("syvelio/export/agones/scaleway_registry_namespace/stage", ScalewayRegistryNamespace.Staging);
            var scalewayRegistryNamespaceProd = SettingsUtils.GetString("syvelio/export/agones/scaleway_registry_namespace/prod", ScalewayRegistryNamespace.Production);
            ScalewayRegistryNamespace = new DeploymentEnvVar<string>(scalewayRegistryNamespaceDev, scalewayRegistryNamespaceStage, scalewayRegistryNamespaceProd);
        }
        
        /// <summary>
        /// This is static and needs no instance. Its defaults repeat the property initializers, so
        /// changing one default means changing both.
        /// </summary>
        public static void RegisterEditorSettings()
        {
            SettingsUtils.RegisterSetting(
                ArchiveTarSettingsPath,
                defaultValue: true,
                type: Variant.Type.Bool,
                isShared: true
            );
            
            SettingsUtils.RegisterSetting(
                DisableLightsSettingsPath,
                defaultValue: true,
                type: Variant.Type.Bool,
                isShared: true
            );

            // The editor shows this as a dropdown of the three comma-joined names. A choice only
            // survives loading if it matches an ImageBuildBehavior member name; otherwise TryParse
            // falls back to the default.
            SettingsUtils.RegisterSetting(
                "syvelio/export/" + ImageBuildBehaviorSettingsPath,
                defaultValue: "BuildAndPushImageToScaleway",
                type: Variant.Type.String,
                isShared: true,
                propertyHint: PropertyHint.Enum,
                hintString: string.Join(',', new[] { "DoNotBuildImage", "BuildImage", "BuildAndPushImageToScaleway" })
            );
            
            SettingsUtils.RegisterSetting(
                "syvelio/export/agones/scaleway_region/dev",
                defaultValue: "fr-par",
                type: Variant.Type.String,
                isShared: true
            );
            
            SettingsUtils.RegisterSetting(
                "syvelio/export/agones/scaleway_region/stage",
                defaultValue: "fr-par",
                type: Variant.Type.String,
                isShared:true
            );
            
            SettingsUtils.RegisterSetting(
                "syvelio/export/agones/scaleway_region/prod",
                defaultValue: "fr-par",
                type: Variant.Type.String,
                isShared:true
            );
            
            SettingsUtils.RegisterSetting(
                "syvelio/export/agones/scaleway_registry_namespace/dev",
                defaultValue: "",
                type: Variant.Type.String,
                isShared:true
            );
            
            SettingsUtils.RegisterSetting(
                "syvelio/export/agones/scaleway_registry_namespace/stage",
                defaultValue: "",
                type: Variant.Type.String,
                isShared:true
            );
            
            SettingsUtils.RegisterSetting(
                "syvelio/export/agones/scaleway_registry_namespace/prod",
                defaultValue: "",
                type: Variant.Type.String,
                isShared:true
            );
        }
    }
}
