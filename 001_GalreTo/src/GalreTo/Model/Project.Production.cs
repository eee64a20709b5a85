/*
 * Runs model production either in this process, as three passes of initialize, produce and
 * terminate over the project's producers, or in a separate build program whose standard output is
 * parsed into production events and whose result file is read back. ParseOutOfProcess reuses the
 * out-of-process path with flags set and turns the reported error strings into an error
 * collection. The build program is picked through GetCodeFluentBuildFile, using the highest target
 * framework version any producer reports. Option and indicator elements are loaded from the
 * project's XML. Each element is filtered by enabled state, import step, import flag and load
 * options before LoadImport runs between the importing and imported events.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.ComponentModel;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using System.Text;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Data.Common;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Security.Principal;
using System.Threading;
using GalreTo.Runtime;
using System.Diagnostics;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Production;
using GalreTo.Model.Packaging;

namespace GalreTo.Model
{
	#region Project

	public sealed partial class Project : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IServiceContainer, IDescribable, IMultiNodeSelector, IRuleCollectionNode
	{
		#region IsOutOfProcessMode

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool IsOutOfProcessMode
		{
			get
			{
				return _isOutOfProcessMode;
			}
			set
			{
				_isOutOfProcessMode = value;
			}
		}

		/// <summary>
		/// Runs the build program as a child process on the saved package and returns the results
		/// it writes, or null when no result file appears. Each producer's generated-file list is
		/// cleared first, since the child process does the producing. Optional switches are added
		/// only when set, each ending in a space; for Flags with integer value 3 the arguments
		/// contain "/f:3 ".
		/// </summary>
		public ProductionResults ProduceOutOfProcess(ProductionOptions options, Producer.OnProductionEventHandler handler, OptionsBuildPlatform buildPlatform, string commandLineEnd)
		{
			if (Package == null)
			{
				throw new InvalidOperationException();
			}
			if (options == null)
			{
				options = new ProductionOptions();
			}

			string executable;
			// The program is chosen from the requested platform and the highest target framework
			// any producer reports.
			string fileName = GetCodeFluentBuildFile(buildPlatform, MaxTargetFrameworkVersion, out executable);

			foreach (Producer producer in this.Producers)
			{
				producer.ClearGeneratedFiles();
			}

			string cfFlags = null;
			if (options.Flags != ProductionOptionsFlags.None)
			{
				cfFlags = "/f:" + ((int) options.Flags) + " ";
			}

			string language = null;
			string lang = options.GetEnabledStatesString();
			if (!string.IsNullOrEmpty(lang))
			{
				language = "/mfl:" + options.GetEnabledStatesString() + " ";
			}

			string isNonLatin = null;
			if (CfqlAllowsNonLatinCharacters)
			{
				isNonLatin = "/allowdiacritics:true ";
			}

			// The model file passed in quotes is the root model part's path with its extension
			// replaced by cfx.
			string cfFile = Path.ChangeExtension(Package.RootModelPart.AbsoluteFilePath, "cfx");

			// Results come back through a file in the temp folder, named after the package file
			// plus ".result". It is read and deleted after the output ends.
			string results = Path.Combine(Path.GetTempPath(), Path.GetFileName(Package.FilePath) + ".result");
			int id;
			// The current process id is sent with /pid; if it can't be read, 0 is sent instead.
			try
			{
				id = Process.GetCurrentProcess().Id;
			}
			catch
			{
				id = 0;
			}

			string args = "\"" + Package.FilePath + "\" /fl:true " + isNonLatin + cfFlags + language + "/fr:true \"" + cfFile + "\" /pid:" + id + " /codefluentlicense:" + "/handler:OnProductionEvent /results:\"" + results + "\" " + commandLineEnd;

			using (Process process = new Process())
			{
				process.StartInfo.FileName = fileName;
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.WorkingDirectory = Package.DirectoryPath;
				process.StartInfo.Arguments = args;
				// Standard output is redirected and read as UTF-8, because each line is parsed as
				// a production event.
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
				process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				process.StartInfo.CreateNoWindow = true;
				if ((buildPlatform & OptionsBuildPlatform.CodeFluentEntities32Bits) == OptionsBuildPlatform.CodeFluentEntities32Bits)
				{
					if (Environment.OSVersion.Version.Major >= 6)
					{
						process.StartInfo.Verb = "runas";
					}
				}
				process.Start();
				// Reads until ReadLine returns null at the end of the output stream, so this call
				// blocks until the child closes its output. Without a handler the lines are still
				// read and discarded.
				for(; ; )
				{
					string line = process.StandardOutput.ReadLine();
					if (line == null)
					{
						break;
					}
					if (handler != null)
					{
						// Lines that don't parse as an event give null and are ignored.
						ProductionEventArgs evtProd = Producer.ParseProductionEvent(this, line);
						if (evtProd != null)
						{
							handler(this, evtProd);
							// When the handler sets Cancel, the child is asked to close its main
							// window, and reading goes on until its output ends.
							if (evtProd.Cancel)
							{
								process.CloseMainWindow();
							}
						}
					}
				}
				ProductionResults prodRes = null;
				// Without a result file the method returns null, and ParseOutOfProcess allows for
				// that.
				if (File.Exists(results))
				{
					prodRes = ProductionResults.Deserialize(results);
					IOUtilities.PathDelete(results);
				}
				return prodRes;
			}
		}

		/// <summary>
		/// Loads the saved package in the build program without producing files, and returns the
		/// errors it reports. The build program loads the package as its command line gives it, so
		/// the load and background options are not passed on.
		/// </summary>
		public ErrorCollection ParseOutOfProcess(ProjectLoadOptions loadOptions, OptionsBuildPlatform buildPlatform, BackgroundOptions backgroundOptions)
		{
			ProductionOptions options = new ProductionOptions();
			// The flags reach the build program as /f with their integer value, and only the
			// errors in its result file are used here.
			options.Flags = ProductionOptionsFlags.DoNotProduceFiles | ProductionOptionsFlags.DontProduceInstances;
			ProductionResults results = ProduceOutOfProcess(options, null, buildPlatform, null);
			ErrorCollection errors = new ErrorCollection();
			// A null result gives an empty collection; each error string becomes its own exception
			// object.
			if (results != null)
			{
				foreach (string error in results.Errors)
				{
					errors.Add(new CodeFluentException(error));
				}
			}
			return errors;
		}

		public void Produce()
		{
			Produce(null);
		}

		/// <summary>
		/// Returns the path of the build program for the platform and reports the matching
		/// executable name through exe. That name is set before any throw, so the error message can
		/// use it. The 64-bit flag wins whenever it is set; otherwise the 32-bit path is used. For
		/// a target framework of 4.0 or above, a file named by LicenseHelper.Run in the same
		/// directory is preferred when it exists. A null version, or one below 4 such as 3.5, keeps
		/// the platform path.
		/// </summary>
		internal static string GetCodeFluentBuildFile(OptionsBuildPlatform platform, Version targetFrameworkVersion, out string exe)
		{
			string fileName;

			if ((platform & OptionsBuildPlatform.CodeFluentEntities64Bits) == OptionsBuildPlatform.CodeFluentEntities64Bits)
			{
				fileName = CodeFluentBuild64BitsPath;
				exe = LicenseHelper.Run64;
			}
			else
			{
				fileName = CodeFluentBuild32BitsPath;
				exe = LicenseHelper.Run32;
			}

			// A null or empty configured path throws, with a message that names the executable.
			if (string.IsNullOrEmpty(fileName))
			{
				throw new CodeFluentException(Strings.GetString("CodeFluentFileNotFound", exe));
			}

			Version version = targetFrameworkVersion;
			if (version == null || version.Major < 4)
			{
				return fileName;
			}

			string file = Path.Combine(Path.GetDirectoryName(fileName), LicenseHelper.Run);
			if (IOUtilities.FileExists(file))
			{
				return file;
			}

			return fileName;
		}

		/// <summary>
		/// Starts from the default major.minor version and raises it to the largest version
		/// reported by any producer instance that implements IDesignProducer. With a default of 3.5
		/// and producers reporting 4.0 and 4.5, the result is 4.5. Exceptions from a producer are
		/// swallowed, so a producer that fails to report is left out instead of stopping the scan.
		/// </summary>
		private Version MaxTargetFrameworkVersion
		{
			get
			{
				Version targetFrameworkVersion = new Version(DefaultTargetFrameworkMajor, DefaultTargetFrameworkMinor);
				foreach (Producer producer in Producers)
				{
					try
					{
						IDesignProducer dp = producer.Instance as IDesignProducer;
						if (dp != null && dp.TargetFrameworkVersion != null && dp.TargetFrameworkVersion > targetFrameworkVersion)
						{
							targetFrameworkVersion = dp.TargetFrameworkVersion;
						}
					}
					catch
					{
					}
				}
				return targetFrameworkVersion;
			}
		}

		/// <summary>
		/// Runs the enabled producers in this process in three separate passes, so every producer
		/// is initialized before any produces, and all produce before any terminates. In each pass,
		/// a producer marked IsLast ends that pass after it runs. When LoadOptions contains
		/// Exception, producer calls are unguarded and any exception leaves the method. Otherwise
		/// the exception is reported as an event and rethrown only when
		/// MustStopProductionOnException is set.
		/// </summary>
		public void Produce(ProductionOptions options)
		{
			// The project must be backed by an XML element that belongs to a document.
			if (Element == null || Element.OwnerDocument == null)
			{
				throw new InvalidOperationException();
			}

			// The entity count, edition and environment checks all run before any producer is
			// touched, and which feature checks are made depends on whether the current process is
			// 64-bit.
			if (Entities.Count > MaximumEntities)
			{
				throw new GalreToLicenseException("Your license does not permit the production of models having more than " + MaximumEntities + " entities.");
			}

			if (GalreToContext.Is64BitsProcess)
			{
				CheckFeature(1, 8, LicenseHelper.Model64, LicenseHelper.Model);
				CheckFeature(1, 8, LicenseHelper.Model64, LicenseHelper.Studio);
			}
			else
			{
				CheckFeature(1, 8, LicenseHelper.Model32, LicenseHelper.Model);
				CheckFeature(1, 8, LicenseHelper.Model32, LicenseHelper.Studio);
			}

			if (!IsLicensedEnvironment)
			{
				LicenseViolation(1, 8, "env");
			}

			if (!IsEditionLicensed(LicenseHelper.Model) && !IsEditionLicensed(LicenseHelper.Studio) && !IsEditionLicensed(LicenseHelper.Server))
			{
				LicenseViolation(1, 111, "hyph");
			}

			if (Patterns.Count > 0)
			{
				LicenseViolation(1, 7, "plcs");
				bool matched = false;
				foreach(Pattern pattern in this.Patterns)
				{
					if (pattern.IsMatched)
					{
						matched = true;
						break;
					}
				}
				if (matched)
				{
					LicenseViolation(1, 111, "mtch");
				}
			}

			// Production is refused in design mode, and this is checked only after the checks
			// above.
			if(DesignMode)
			{
				throw new CodeFluentException(Strings.GetString("CannotProduceDesignMode"));
			}

			if(options == null)
			{
                options = new ProductionOptions();
			}
			
			// Every producer is validated and its generated-file list cleared, disabled ones
			// included. An exception from Validate leaves before the try block, so the finally
			// that saves metadata files doesn't run.
			foreach (Producer producer in this.Producers)
			{
				producer.Validate();
                producer.ClearGeneratedFiles();
			}

			byte[] checkSumBytes = BitConverter.GetBytes(ModelCheckSum);
			ModelVersion = new Version(checkSumBytes[3], checkSumBytes[2], checkSumBytes[1], checkSumBytes[0]);
			CreateNodesShortIds(false);

			// Everything from here on is inside the try, so metadata files are saved by the
			// finally block even when a producer throws.
			try
			{
				// sets the culture.
				if (!Thread.CurrentThread.CurrentCulture.Equals(Culture))
				{
					// The culture stays set on the calling thread after production and is not
					// restored.
					Thread.CurrentThread.CurrentCulture = Culture;
				}

				// initialization of producers !
				foreach (Producer producer in this.Producers)
				{
					// enabled ?
					if (options.IsEnabled(producer))
					{
						// instance ?
						if (producer.Instance == null)
						{
							// A producer without an instance gets one creation attempt, and ex
							// holds the error text if that attempt throws. A warning naming the
							// producer as skipped is then raised, and the loop moves on without
							// initializing it in this pass.
							string ex = null;
                            try
                            {
                                producer.GetNewInstance();
                            }
                            catch (Exception inner)
                            {
                                ex = "Instance cannot be created: " + GalreToRuntimeException.GetAllMessages(inner);
                            }

                            this.OnProducerEvent(this, ProductionEventArgs.CreateWarningEvent(string.Concat("The XML producer '", producer.TypeName, "' was skipped: ", ex), producer.TypeName));

							continue;
						}

                        // defines the name.
                        string producerName = producer.Name;
                        // Events use the producer's Name, falling back to the full type name of
                        // its instance when no name is set; the later passes repeat this.
                        if (producerName == null)
                        {
                            producerName = producer.Instance.GetType().FullName;
                        }

                        // Configure is called only for instances implementing
                        // IConfigurableProducer, after Initialize, and receives the same options
                        // object that decides which producers are enabled.
                        if ((this.LoadOptions & ProjectLoadOptions.Exception) == ProjectLoadOptions.Exception)
						{
							this.OnProducerEvent(this, ProductionEventArgs.CreateInitializationEvent(producerName, producer));
							producer.Instance.Initialize(this, producer);
                            if (producer.Instance is IConfigurableProducer)
                            {
                                ((IConfigurableProducer)producer.Instance).Configure(options);
                            }
							this.OnProducerEvent(this, ProductionEventArgs.CreateInitializationSucceedEvent(producerName, producer));
						}
						else
						{
							try
							{
								this.OnProducerEvent(this, ProductionEventArgs.CreateInitializationEvent(producerName, producer));
								producer.Instance.Initialize(this, producer);
                                if (producer.Instance is IConfigurableProducer)
                                {
                                    ((IConfigurableProducer)producer.Instance).Configure(options);
                                }
                                this.OnProducerEvent(this, ProductionEventArgs.CreateInitializationSucceedEvent(producerName, producer));
							}
							catch (Exception ex)
							{
								// The failure is reported against the producer's type name. When
								// the exception is not rethrown, the producer still has an
								// instance, so it takes part in the production and termination
								// passes.
								this.OnProducerEvent(this, ProductionEventArgs.CreateExceptionEvent(ex, "Production", producer.TypeName));

								if (this.MustStopProductionOnException)
								{
									throw;
								}
							}
						}

						// last ?
						if (producer.IsLast)
						{
							break;
						}
					}
				}

				#region Process

				// production of producers !
				foreach (Producer producer in this.Producers)
				{
					// enabled ?
					if (options.IsEnabled(producer) && producer.Instance != null)
					{
                        // defines the name.
                        string producerName = producer.Name;
                        if (producerName == null)
                        {
                            producerName = producer.Instance.GetType().FullName;
                        }

                        if ((this.LoadOptions & ProjectLoadOptions.Exception) == ProjectLoadOptions.Exception)
						{
							this.OnProducerEvent(this, ProductionEventArgs.CreateProductionEvent(producerName, producer));
							// WaitBefore and WaitAfter are in milliseconds, and each wait is
							// announced with an information event first.
							if (producer.WaitBefore > 0)
							{
								this.OnProducerEvent(this, ProductionEventArgs.CreateInformationEvent("Waiting before " + producer.WaitBefore + " ms..."));
								Thread.Sleep(producer.WaitBefore);
							}
							producer.Instance.Produce();
						}
						else
						{
							try
							{
								this.OnProducerEvent(this, ProductionEventArgs.CreateProductionEvent(producerName, producer));
								if (producer.WaitBefore > 0)
								{
									this.OnProducerEvent(this, ProductionEventArgs.CreateInformationEvent("Waiting before " + producer.WaitBefore + " ms..."));
									Thread.Sleep(producer.WaitBefore);
								}
								producer.Instance.Produce();
							}
							catch (Exception ex)
							{
								this.OnProducerEvent(this, ProductionEventArgs.CreateExceptionEvent(ex, "Production", producer.TypeName));

								if (this.MustStopProductionOnException)
								{
									throw;
								}
							}
						}

						// The wait after runs outside the try, so it happens even when Produce
						// failed and the exception was only reported.
						if (producer.WaitAfter > 0)
						{
							this.OnProducerEvent(this, ProductionEventArgs.CreateInformationEvent("Waiting after " + producer.WaitAfter + " ms..."));
							Thread.Sleep(producer.WaitAfter);
						}

						// last ?
						if (producer.IsLast)
						{
							break;
						}
					}
				}
				#endregion

				#region Termination

				// 'termination' (typically, files are written to disk here) !
				foreach (Producer producer in this.Producers)
				{
					// enabled ?
					if (options.IsEnabled(producer) && producer.Instance != null)
					{
                        // defines the name.
                        string producerName = producer.Name;
                        if (producerName == null)
                        {
                            producerName = producer.Instance.GetType().FullName;
                        }

                        if ((this.LoadOptions & ProjectLoadOptions.Exception) == ProjectLoadOptions.Exception)
						{
							this.OnProducerEvent(this, ProductionEventArgs.CreateTerminationEvent(producerName, producer));
							producer.Instance.Terminate();
						}
						else
						{
							try
							{
								this.OnProducerEvent(this, ProductionEventArgs.CreateTerminationEvent(producerName, producer));
								producer.Instance.Terminate();
							}
							catch (Exception ex)
							{
								this.OnProducerEvent(this, ProductionEventArgs.CreateExceptionEvent(ex, "Production", producer.TypeName));

								if (this.MustStopProductionOnException)
								{
									throw;
								}
							}
						}

						// last ?
						if (producer.IsLast)
						{
							break;
						}
					}
				}

				#endregion
			}
			finally
			{
				// save meta data files
				MetaDataFiles.Save(false);
			}
		}
		#endregion

		#region MetaDataFiles

		/// <summary>
		/// The collection is replaced only from inside the class, and Produce saves it at the end
		/// of every run that reaches the producer passes.
		/// </summary>
		[Browsable(false)]
		public MetaDataFileCollection MetaDataFiles
		{
			get
			{
				return metaDataFiles;
			}
			private set
			{
				metaDataFiles = value;
			}
		}

		#endregion

		#region LoadProjectOptions

		/// <summary>
		/// Loads option elements first, whatever the flags, then stops when NoModel is set.
		/// Otherwise it loads Indicators elements using their own import attribute, and
		/// IndicatorsModelling elements treated as imports. Only elements at the Start import step
		/// pass here; other steps are handled through LoadInsideIndicators.
		/// </summary>
		private void LoadProjectOptions(ProjectLoadOptions op)
		{
            LoadOptionsNodes(op);

			if ((op & ProjectLoadOptions.NoModel) == ProjectLoadOptions.NoModel)
			{
				return;
			}

			#region Indicators

			XmlNodeList nodes = document.SelectNodes("cf:Indicators", GalreTo.Model.Common.Constants.CodeFluentNamespaceManager);
			if (nodes != null)
			{
				foreach (XmlElement element in nodes)
				{
					LoadElement(element, op, false);
				}
			}

			#endregion

			#region Indicators Modelling

			nodes = document.SelectNodes("cf:IndicatorsModelling", GalreTo.Model.Common.Constants.CodeFluentNamespaceManager);
			if (nodes != null)
			{
				foreach (XmlElement element in nodes)
				{
					LoadElement(element, op, true);
				}
			}

			#endregion
		}

		private void LoadOptionsNodes(ProjectLoadOptions op)
		{
			XmlNodeList nodes = document.SelectNodes("cf:Options", GalreTo.Model.Common.Constants.CodeFluentNamespaceManager);
			if (nodes != null)
			{
				foreach (XmlElement element in nodes)
				{
					LoadElement(element, op, false);
				}
			}
		}

		#endregion

		#region ProcessElement

		/// <summary>
		/// Applies a chain of filters, each returning early, before loading an element. The element
		/// must be enabled and at the Start step, must not be excluded by its not-load options, and
		/// must fit the Exception or NoException option for its import kind. A false return from
		/// OnImportingEvent also cancels the load, and OnImportedEvent is raised only after
		/// LoadImport returns.
		/// </summary>
		private void LoadElement(XmlElement element, ProjectLoadOptions op, bool defaultImport)
		{
			if (!Node.IsEnabled(element))
			{
				return;
			}

            ImportStep step = XmlUtilities.GetAttribute<ImportStep>(element, "import.step", ImportStep.Start);

			if (step != ImportStep.Start)
			{
				return;
			}

            bool import;
            if (defaultImport)
            {
                import = true;
            }
            else
            {
                import = XmlUtilities.GetAttribute(element, "import", false);
            }

			// Service mode forces every element to load as a non-import, which also changes the
			// default not-load options used by the next check.
			if (IsServiceMode)
			{
                import = false;
			}

			if (IsNotLoaded(op, element, import))
			{
				return;
			}

			// Imports are skipped when loading with Exception, and non-imports when loading with
			// NoException. With neither option set, both kinds load.
			if (import && ((op & ProjectLoadOptions.Exception) == ProjectLoadOptions.Exception))
			{
				return;
			}

			if (!import && ((op & ProjectLoadOptions.NoException) == ProjectLoadOptions.NoException))
			{
				return;
			}

			if (!OnImportingEvent(element))
			{
				return;
			}

			LoadImport(element, op, import, defaultImport);

			OnImportedEvent(element);
		}

		/// <summary>
		/// Reads the element's not.load.options attribute, which defaults to Exception for imports
		/// and None otherwise. It returns true when every bit of that value is present in op. An
		/// import without the attribute, loaded with an op containing Exception, gives true; a
		/// value of None never excludes an element.
		/// </summary>
		private static bool IsNotLoaded(ProjectLoadOptions op, XmlElement element, bool import)
		{
			ProjectLoadOptions defaultOptions;

			if (import)
			{
				defaultOptions = ProjectLoadOptions.Exception;
			}
			else
			{
				defaultOptions = ProjectLoadOptions.None;
			}

			ProjectLoadOptions notLoadOptions = XmlUtilities.GetAttribute<ProjectLoadOptions>(element, "not.load.options", defaultOptions);

			if (notLoadOptions != ProjectLoadOptions.None)
			{
				if ((op & notLoadOptions) == notLoadOptions)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region LoadInside

		/// <summary>
		/// Loads only Indicators and IndicatorsModelling elements whose import.step equals the
		/// given step, and does nothing when NoModel is set. Option elements are not visited here.
		/// </summary>
		private void LoadInsideIndicators(ProjectLoadOptions op, ImportStep step)
		{
			if ((op & ProjectLoadOptions.NoModel) == ProjectLoadOptions.NoModel)
			{
				return;
			}

			#region Indicators

			XmlNodeList nodes = document.SelectNodes("cf:Indicators", GalreTo.Model.Common.Constants.CodeFluentNamespaceManager);
			if (nodes != null)
			{
				foreach (XmlElement element in nodes)
				{
					LoadInsideElement(element, op, step, false);
				}
			}
			#endregion

			#region Indicators Modelling

			nodes = document.SelectNodes("cf:IndicatorsModelling", GalreTo.Model.Common.Constants.CodeFluentNamespaceManager);
			if (nodes != null)
			{
				foreach (XmlElement element in nodes)
				{
					LoadInsideElement(element, op, step, true);
				}
			}
			#endregion
		}

		/// <summary>
		/// Applies the same filters as LoadElement, except that the element's step must equal the
		/// requested step instead of Start. An element without import.step counts as Start.
		/// </summary>
		private void LoadInsideElement(XmlElement element, ProjectLoadOptions op, ImportStep step, bool modelling)
		{
			if (!Node.IsEnabled(element))
			{
				return;
			}

			ImportStep currentstep = XmlUtilities.GetAttribute<ImportStep>(element, "import.step", ImportStep.Start);

			if (currentstep != step)
			{
				return;
			}

            bool import;
            if (modelling)
            {
                import = true;
            }
            else
            {
                import = XmlUtilities.GetAttribute(element, "import", false);
            }

			if (IsServiceMode)
			{
				import = false;
			}

			if (IsNotLoaded(op, element, import))
			{
				return;
			}

			if (import && ((op & ProjectLoadOptions.Exception) == ProjectLoadOptions.Exception))
			{
				return;
			}

			if (!import && ((op & ProjectLoadOptions.NoException) == ProjectLoadOptions.NoException))
			{
				return;
			}

			if (!OnImportingEvent(element))
			{
				return;
			}

			LoadImport(element, op, import, modelling);

			OnImportedEvent(element);
		}

		#endregion
	}
	#endregion
}
