-- The Autobench tables, as the SQL Server stand-in (stubs/SqlClient) creates them in SQLite
-- when they are missing. Columns stand in the order AutobenchLogger's INSERTs give them.
-- Text compares without case, as under SQL Server's default collation. A request is open until
-- its status is set (RequestStatusID NULL).
CREATE TABLE IF NOT EXISTS AB_Projects (ProjectID smallint PRIMARY KEY, ProjectName nvarchar(100) COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS AB_Scenarios (ProjectID smallint, ScenarioID smallint, ScenarioName nvarchar(100) COLLATE NOCASE, Description nvarchar(255) COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS AB_TestCases (ProjectID smallint, TestCaseID int, TestCaseName nvarchar(100) COLLATE NOCASE, Description nvarchar(255) COLLATE NOCASE, Owner nvarchar(100) COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS AB_PerfCounters (ProjectID smallint, PerfCounterID smallint, PerfCounterName nvarchar(100) COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS AB_TestCasesinScenario (ProjectID smallint, ScenarioID smallint, TestCaseID int, Sequence int);
CREATE TABLE IF NOT EXISTS AB_PerfCountersInTestCase (ProjectID smallint, TestCaseID int, PerfCounterID smallint, Active bit, Goal float, Tolerance float);
CREATE TABLE IF NOT EXISTS AB_RequestQueue (RequestQueueID integer PRIMARY KEY AUTOINCREMENT, ProjectID smallint, BuildNumber nvarchar(50) COLLATE NOCASE, MachineName nvarchar(100) COLLATE NOCASE, RequestStatusID int);
CREATE TABLE IF NOT EXISTS AB_BaselineResults (RequestQueueID int, TestCaseID int, PerfCounterID smallint, Iteration int, Value int, Excluded bit);
