/*
 * Runs remote-analysis pieces against in-process fakes: BelraLor looking up machines that
 * VimClientImpl registered in memory, encryption round trips, a broker configuration served by a
 * local HTTP listener, a thread pool working through queued analysis jobs while posting status
 * through the Mediator, and a template tree edited in memory. Several tests change singletons or
 * static registries, so the class runs inside a shared xUnit collection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using GarsaNex.BackgroundWorkerTP;
using GarsaNex.Common;
using GarsaNex.DataAccess;
using GarsaNex.Model.AnalyzeModel;
using GarsaNex.Model.Common;
using GarsaNex.ViewModel.AnalyzeViewModel;
using GarsaNex.VMCommunication;
using VMware.Vim;
using Xunit;

namespace GarsaNex.Tests
{
    /// <summary>
    /// The "Program" collection stops xUnit running this class in parallel with other classes in
    /// that collection, because these tests change static state such as the VimClientImpl
    /// inventory, the Mediator and TemplateDataProvider.Instance.
    /// </summary>
    [Collection("Program")]
    public class RemoteAnalysisTests
    {
        [Fact]
        public void PowerState_OfAVirtualMachineByExactName()
        {
            // The names force exact matching: "desktop-0" is a prefix of "desktop-01", which is a
            // prefix of "desktop-010", and "gold (1)" checks that spaces and parentheses are
            // matched literally.
            VimClientImpl.AddVirtualMachine("vc.test", "desktop-01", VirtualMachinePowerState.poweredOn, "host-a");
            VimClientImpl.AddVirtualMachine("vc.test", "desktop-010", VirtualMachinePowerState.suspended, "host-a");
            VimClientImpl.AddVirtualMachine("vc.test", "gold (1)", VirtualMachinePowerState.poweredOff, "host-a");
            try
            {
                var client = new BelraLor("vc.test", "admin", "secret");
                Assert.Equal("poweredOn", client.GetPowerState("desktop-01"));
                Assert.Equal("suspended", client.GetPowerState("desktop-010"));
                // A name that only prefixes registered machines yields an empty string, while an
                // empty or null name throws, as do a null server or an empty user passed to the
                // constructor.
                Assert.Equal("", client.GetPowerState("desktop-0"));
                Assert.Equal("poweredOff", client.GetPowerState("gold (1)"));
                Assert.Throws<ArgumentException>(() => client.GetPowerState(""));
                Assert.Throws<ArgumentNullException>(() => client.GetPowerState(null));
                Assert.Throws<ArgumentNullException>(() => new BelraLor(null, "admin", "secret"));
                Assert.Throws<ArgumentException>(() => new BelraLor("vc.test", "", "secret"));
            }
            finally
            {
                // Removing the server in finally clears the fake inventory even when an assertion
                // fails.
                VimClientImpl.RemoveServer("vc.test");
            }
        }

        [Fact]
        public void Passwords_RoundTripThroughTheCryptoProvider()
        {
            // The non-ASCII characters show that the text's encoding survives a round trip.
            string encrypted = CryptoProvider.Instance.Encrypt("P@ssw0rd äö");
            Assert.NotEqual("P@ssw0rd äö", encrypted);
            // Encrypting the same text twice must give different results, yet both decrypt to the
            // plaintext, and the empty string also survives.
            Assert.NotEqual(encrypted, CryptoProvider.Instance.Encrypt("P@ssw0rd äö"));
            Assert.Equal("P@ssw0rd äö", CryptoProvider.Instance.Decrypt(encrypted));
            Assert.Equal("", CryptoProvider.Instance.Decrypt(CryptoProvider.Instance.Encrypt("")));
        }

        [Fact]
        public void Broker_DomainsReadFromItsConfiguration()
        {
            int port = PublicTemplatesTests.FreePort();
            using (var broker = new HttpListener())
            {
                broker.Prefixes.Add("http://127.0.0.1:" + port + "/broker/");
                broker.Start();
                string posted = null;
                // The thread serves exactly one request: it records the posted body, then answers
                // with a service principal and a domain parameter that has two values.
                var answer = new Thread(() =>
                {
                    HttpListenerContext context = broker.GetContext();
                    posted = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                    byte[] body = Encoding.UTF8.GetBytes("<broker version='1.0'><configuration>"
                        + "<broker-service-principal><name>cs01$@corp.example.test</name></broker-service-principal>"
                        + "<authentication><screen><params>"
                        + "<param><name>username</name><values><value>x</value></values></param>"
                        + "<param><name>domain</name><values><value>CORP</value><value>LAB</value></values></param>"
                        + "</params></screen></authentication></configuration></broker>");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                answer.Start();

                var helper = new ViewBrokerHelper("127.0.0.1:" + port);
                // Join after connect ensures the responder has finished writing posted before it
                // is read.
                Assert.True(helper.connect());
                answer.Join();
                Assert.Contains("<get-configuration/>", posted);
                Assert.Equal(new[] { "CORP", "LAB" }, helper.Domains);
                Assert.Equal("CORP", helper.getDomainFirstOrDefault());
                // The expected value is the part of "cs01$@corp.example.test" that follows the
                // '@'.
                Assert.Equal("corp.example.test", helper.DomainFullName);
            }
            // With nothing listening on a fresh port, connect returns false instead of throwing.
            Assert.False(new ViewBrokerHelper("127.0.0.1:" + PublicTemplatesTests.FreePort()).connect());
        }

        [Fact]
        public void ThreadPool_RunsQueuedAnalysesAndReportsThem()
        {
            var reports = new List<string>();
            Action<object> colleague = status => { lock (reports) reports.Add((string)status); };
            // The colleague collects every string posted under "AnalysisTaskStatus", and the lock
            // guards against pool threads adding entries while the test reads them.
            Mediator.Instance.Register("AnalysisTaskStatus", colleague);

            var jobs = new List<AnalysisJobViewModel>();
            using (var pool = new BWThreadPool(1, 1))
            {
                for (int i = 0; i < 3; i++)
                {
                    var vm = new VMModel { Name = "127.0.0." + (200 + i), Template = "Windows 7 (built-in)", UserName = "admin", Password = CryptoProvider.Instance.Encrypt("secret") };
                    var job = new AnalysisJobViewModel(vm);
                    jobs.Add(job);
                    pool.Run(job);
                }
                // Polls every 50 ms until each job has an EndTime or 60 seconds pass, so an
                // unfinished job fails the assertions after the using block.
                DateTime deadline = DateTime.Now.AddSeconds(60);
                while (jobs.Exists(j => j.EndTime == null) && DateTime.Now < deadline)
                {
                    Thread.Sleep(50);
                }
            }

            Assert.All(jobs, j => Assert.NotNull(j.EndTime));
            // Either outcome is accepted, because the targets need not answer.
            Assert.All(jobs, j => Assert.Contains(j.Status, new[] { "Completed", "Failed" }));
            lock (reports)
            {
                Assert.Contains("TASKSINQUEUE:1", reports);
                Assert.Contains("COMPLETEDTASKS:3", reports);
            }
            // Keeping colleague reachable until the end means a collected delegate cannot explain
            // a missing report.
            GC.KeepAlive(colleague);
        }

        [Fact]
        public void TemplateTree_ListsAStepAddedToAGroup()
        {
            TemplateDataProvider provider = TemplateDataProvider.Instance;
            // Replaces the singleton's document with a single empty group whose id is "1", so the
            // only child afterwards can be the added step.
            provider._templateDoc = TestEnvironment.Xml("<sequence><group name='G' description='' id='1'/></sequence>");
            provider.AddStep(new Step("2", "Spooler", "d", "Services", "*", "Security", "Recommended", "*", "*", new ServiceAction("Service", "Spooler", "Disabled")), "1");

            // Single, then IsType, requires exactly one child, and that child must be a Step.
            Step step = Assert.IsType<Step>(Assert.Single(provider.GetChildNodes("1")));
            Assert.Equal("Recommended", step.UseCaseLevel);
            Assert.Equal("Disabled", ((ServiceAction)step.ActionParam).StartMode);
        }
    }
}
