/*
 * Plain data holders for AWS state: where bucket, trail and server access logs live, how far
 * reading has got, and IAM users, groups and their policies. No type here has logic of its own;
 * code elsewhere fills the properties and reads them back. CloudBucketDetail owns a list of
 * AWSZoneLogDetail entries. GroupUserDetail ties users and groups together, and users and groups
 * each own PolicyDetail lists.
 */
using Chilkat;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;

namespace Clouds
{
    /// <summary>
    /// One bucket's settings and reading progress. bIsCloudTrail and bIsServerAccessLog are
    /// independent flags, and nothing here stops both from being set or neither.
    /// </summary>
    public class CloudBucketDetail
    {
        public string AwsAccessKey { get; set; }
        public string AwsSecretKey { get; set; }
        public string JSONFilePath { get; set; }
        public string TrailName { get; set; }
        public string BucketName { get; set; }
        public string LogFilePrefix { get; set; }
        public string LogFilePrefixWithoutDate { get; set; }
        public string Policy { get; set; }

        public bool bIsCloudTrail { get; set; }

        /// <summary>
        /// Dates, timestamps and tokens are held as strings with no format checked here, so
        /// comparing or ordering them depends on callers using one consistent format.
        /// </summary>
        public string CreateDate { get; set; }
        public string Region { get; set; }
        public string NextContinuationToken { get; set; }
        public string LastModified { get; set; }
        public string Date { get; set; }
        public string AccountID { get; set; }

        /// <summary>
        /// This list has no initializer, so it is null until assigned, unlike the lists in the IAM
        /// classes below.
        /// </summary>
        public List<AWSZoneLogDetail> ZoneDetailList { get; set; }

        #region For Server Access Log
        public bool bIsServerAccessLog { get; set; }
        public string Logging { get; set; }
        public string TargetBucket { get; set; }
        public string TargetPrefix { get; set; }
        public string StartTime { get; set; }
        public string StartAfter { get; set; }
        public string SerAccLastModified { get; set; }
        #endregion
    }
    /// <summary>
    /// Per-zone copies of fields that CloudBucketDetail also holds at bucket level, so each entry
    /// in ZoneDetailList keeps its own StartAfter, LastModified and prefix values.
    /// </summary>
    public class AWSZoneLogDetail
    {
        public string ZoneName { get; set; }
        public string Prefix { get; set; }
        public string StartAfter { get; set; }
        public string LastModified { get; set; }
        public string AccountID { get; set; }
        public string Date { get; set; }
        public string Splitter { get; set; }
        public string LogFilePrefixWithoutDate { get; set; }
    }

    /// <summary>
    /// Flags such as IsMultiRegionTrail and LogFileValidationEnabled are strings, not bools, so
    /// callers must compare text values.
    /// </summary>
    public class DescribeTrails
    {
        public string HasCustomEventSelectors { get; set; }
        public string LogFileValidationEnabled { get; set; }
        public string IncludeGlobalServiceEvents { get; set; }
        public string IsMultiRegionTrail { get; set; }
        public string S3BucketName { get; set; }
        public string HomeRegion { get; set; }
        public string Name { get; set; }
        public string TrailARN { get; set; }
        public string S3KeyPrefix { get; set; }

        public string LogPrefix { get; set; }
        public string AccountID { get; set; }
    }
    public class UserDetail
    {
        /// <summary>
        /// Both backing lists start empty, so a new UserDetail returns empty lists rather than
        /// null. The setters replace the reference, so assigning null makes the getter return null.
        /// </summary>
        private List<PolicyDetail> ObjUserPolicyDetail = new List<PolicyDetail>();
        private List<GroupDetail> ObjGroupDetail = new List<GroupDetail>();

        public string ClientId { get; set; }
        public string UserId { get; set; }
        public string _Path { get; set; }
        public string UserName { get; set; }
        public string Arn { get; set; }
        public string CreateDate { get; set; }
        public string PasswordLastUsed { get; set; }
        public string GroupName { get; set; }
        public string Permission { get; set; }
        /// <summary>
        /// bS3Permission is set from outside; no class here computes it from the attached policies
        /// or groups.
        /// </summary>
        public bool bS3Permission { get; set; }

        public List<PolicyDetail> lUserPolicyDetail
        {
            get { return ObjUserPolicyDetail; }
            set { ObjUserPolicyDetail = value; }
        }

        public List<GroupDetail> lGroupDetail
        {
            get { return ObjGroupDetail; }
            set { ObjGroupDetail = value; }
        }
    }

    public class GroupDetail
    {
        /// <summary>
        /// Starts empty for the same reason as the user lists: lGroupPolicyDetail can be enumerated
        /// on a new object.
        /// </summary>
        private List<PolicyDetail> ObjGroupPolicyDetail = new List<PolicyDetail>();



        public string Path { get; set; }
        public string GroupName { get; set; }
        public string Arn { get; set; }
        public string GroupId { get; set; }
        public string CreateDate { get; set; }
        public string Permission { get; set; }
        public bool bS3Permission { get; set; }

        public List<PolicyDetail> lGroupPolicyDetail
        {
            get { return ObjGroupPolicyDetail; }
            set { ObjGroupPolicyDetail = value; }
        }
    }

    public class PolicyDetail
    {
        /// <summary>
        /// The permission list starts empty, and iPermissionList's setter swaps in the caller's
        /// list reference.
        /// </summary>
        private List<string> PermissionList = new List<string>();
        public string PolicyArn { get; set; }
        public string PolicyName { get; set; }
        public string VersionId { get; set; }
        public string Document { get; set; }
        public string _Path { get; set; }
        public string UpdateDate { get; set; }
        public string PolicyId { get; set; }
        public string DefaultVersionId { get; set; }
        public string IsAttachable { get; set; }
        /// <summary>
        /// The only numeric field on the policy, defaulting to 0 when not set.
        /// </summary>
        public int AttachmentCount { get; set; }
        public string CreateDate { get; set; }
        public bool bS3Permission { get; set; }
        public List<string> iPermissionList
        {
            get { return PermissionList; }
            set { PermissionList = value; }
        }
    }

    /// <summary>
    /// UserDetail also carries its own lGroupDetail, so one group can appear both here and under a
    /// user; nothing in this class links or de-duplicates them.
    /// </summary>
    public class GroupUserDetail
    {
        private List<UserDetail> ObjUserDetail = new List<UserDetail>();

        private List<GroupDetail> ObjGroupDetail = new List<GroupDetail>();

        public List<UserDetail> lUserDetail
        {
            get { return ObjUserDetail; }
            set { ObjUserDetail = value; }
        }

        public List<GroupDetail> lGroupDetail
        {
            get { return ObjGroupDetail; }
            set { ObjGroupDetail = value; }
        }
    }
}
