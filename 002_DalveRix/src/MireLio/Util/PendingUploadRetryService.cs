/*
 * When the internet is available, re-sends the active user's tutor exam results that have no
 * upload time, running one UploadExamResult per result with a callback that does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using DalveRix.Action;
using MireLio.Util;
using DalveRix.Util.DB;

namespace MireLio.Util {
	public static class PendingUploadRetryService {
		public static void retryPendingUploads() {
			if (!Helpers.isInternetAvailable()) return;

			List<DalveRix.Model.Exam.ExamResult> pending = ExamResultRepository.allForActiveUser().Where(examResult => examResult.IsTutorExam && string.IsNullOrEmpty(examResult.uploaded_at)).ToList();
			foreach (var examResult in pending) {
				new UploadExamResult(examResult).run(_ => { });
			}
		}
	}
}
